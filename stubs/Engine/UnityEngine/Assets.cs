// Stand-in for the engine's assets and small components (not the engine): sprites, textures, materials,
// curves, audio, text assets, Resources, PlayerPrefs, Debug, Canvas and ParticleSystem. Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Sprite : Object
	{
	}

	public class Texture2D : Object
	{
	}

	public class Material : Object
	{
		public Texture2D mainTexture;
	}

	/// <summary>An easing curve; the tween stand-in moves linearly whatever curve it is given.</summary>
	public class AnimationCurve
	{
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;

		/// <summary>Nothing is heard: the clip is kept as the last one played.</summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			this.clip = clip;
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		/// <summary>Reads Resources/&lt;path&gt;.* beside the program; null when it is missing.</summary>
		public static T Load<T>(string path) where T : Object
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
			if (typeof(T) != typeof(TextAsset) || !Directory.Exists(folder))
				return null;
			string[] files = Directory.GetFiles(folder, Path.GetFileName(path) + ".*");
			if (files.Length == 0)
				return null;
			return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(files[0]) } as T;
		}
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static string GetString(string key, string defaultValue = "")
		{
			return values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = value;
		}

		public static void DeleteAll()
		{
			values.Clear();
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}
	}

	public class Canvas : Behaviour
	{
		/// <summary>No layout in the stand-in, so there is nothing to update.</summary>
		public static void ForceUpdateCanvases()
		{
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}
	}
}

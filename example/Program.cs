// The host's part, not the engine: runs the scene's frames (1/30 s) and takes commands from standard input:
//   press OBJECT METHOD [int] | type OBJECT TEXT | key KEYCODE | tap | scroll OBJECT Y | wait SECONDS | show OBJECT
// Usage: SIEGE_SERVER_URL=http://127.0.0.1:5080 dotnet run --project example -- PLAYER_ID
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Example
{
	public static class Program
	{
		const float FrameTime = 1f / 30f;

		public static void Main(string[] args)
		{
			string serverUrl = Environment.GetEnvironmentVariable("SIEGE_SERVER_URL") ?? "http://127.0.0.1:5080";
			Scene scene = SceneBuilder.Build(serverUrl, args.Length > 0 ? args[0] : "ada");
			scene.root.SetActive(true);
			var commands = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					commands.Add(line);
				commands.CompleteAdding();
			}) { IsBackground = true }.Start();
			float waitUntil = 0f;
			while (true)
			{
				EngineLoop.Tick(FrameTime);
				Thread.Sleep((int)(FrameTime * 1000));
				if (UnityEngine.Time.time < waitUntil)
					continue;
				if (commands.IsCompleted)
					return;
				if (!commands.TryTake(out string command))
					continue;
				try
				{
					waitUntil = UnityEngine.Time.time + Run(scene.root, command.Trim());
				}
				catch (Exception e)
				{
					Console.WriteLine($"{command}: {e.GetBaseException().Message}");
				}
			}
		}

		/// <summary>Carries out one command; returns the seconds to wait before the next.</summary>
		static float Run(GameObject root, string command)
		{
			string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return 0f;
			GameObject target = words.Length > 1 ? SceneBuilder.Find(root, words[1]) : null;
			if (words.Length > 1 && target == null && words[0] != "key" && words[0] != "wait")
				throw new ArgumentException("no object " + words[1]);
			switch (words[0])
			{
				case "press":
					Press(target, words[2]);
					break;
				case "type":
					target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : string.Empty;
					break;
				case "key":
					Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
					break;
				case "tap":
					Input.Tap();
					break;
				case "scroll":
					RectTransform content = target.GetComponent<ScrollRect>().content;
					content.anchoredPosition = new Vector2(content.anchoredPosition.x, float.Parse(words[2]));
					break;
				case "wait":
					return float.Parse(words[1]);
				case "show":
					var text = new StringBuilder();
					Show(target, 0, text);
					Console.Write(text);
					break;
				default:
					throw new ArgumentException("unknown command");
			}
			return FrameTime;
		}

		/// <summary>Calls the method a button on target would call, with an int argument when one is given.</summary>
		static void Press(GameObject target, string call)
		{
			string[] parts = call.Split(' ');
			foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
			{
				MethodInfo method = behaviour.GetType().GetMethod(parts[0], BindingFlags.Instance | BindingFlags.Public, null, parts.Length > 1 ? new[] { typeof(int) } : Type.EmptyTypes, null);
				if (method != null)
				{
					method.Invoke(behaviour, parts.Length > 1 ? new object[] { int.Parse(parts[1]) } : null);
					return;
				}
			}
			throw new ArgumentException("nothing on " + target.name + " has " + call);
		}

		/// <summary>Prints the subtree: names, inactive marks and texts.</summary>
		static void Show(GameObject go, int depth, StringBuilder text)
		{
			text.Append(' ', depth * 2).Append(go.name);
			if (!go.activeSelf)
				text.Append(" (inactive)");
			string label = go.GetComponent<Text>()?.text ?? go.GetComponent<TextMeshProUGUI>()?.text ?? go.GetComponent<InputField>()?.text;
			if (!string.IsNullOrEmpty(label))
				text.Append(": ").Append(label);
			text.AppendLine();
			for (int i = 0; i < go.transform.childCount; i++)
				Show(go.transform.GetChild(i).gameObject, depth + 1, text);
		}
	}
}

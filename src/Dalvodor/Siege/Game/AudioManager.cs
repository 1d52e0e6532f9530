using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class AudioManager : MonoBehaviour
	{
		public static AudioManager instance;

		public AudioSource uiSource;

		public AudioClip[] uiSounds;

		void Awake()
		{
			instance = this;
		}

		/// <summary>Plays the UI clip of that name, if there is one.</summary>
		public void PlayUISound(string soundName, float volume)
		{
			foreach (AudioClip clip in uiSounds)
			{
				if (clip.name == soundName)
				{
					uiSource.PlayOneShot(clip, volume);
					return;
				}
			}
		}
	}
}

/*
 * Exposes itself through a static instance set in Awake and holds the challenge progress bar.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class ChallengesUI : MonoBehaviour
	{
		public static ChallengesUI instance;

		public ChallengeProgressUI challengeProgressUI;

		void Awake()
		{
			instance = this;
		}
	}
}

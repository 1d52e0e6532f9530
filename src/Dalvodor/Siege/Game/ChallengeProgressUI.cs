/*
 * Gives each divider a reward state, checked in this order: no ruleset reward for milestone i + 1
 * hides it, then collected, then earned, then unearned. For example, ChallengeProgress 3 marks
 * milestones 1 to 3 Earned unless they are collected.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>The challenge milestone bar; divider i stands for milestone i + 1.</summary>
	public class ChallengeProgressUI : MonoBehaviour
	{
		public bool rewardPopupVisible;

		public ChallengeProgressDivider[] dividers;

		public void Show(Player player)
		{
			for (int i = 0; i < dividers.Length; i++)
			{
				int milestone = i + 1;
				OneTimeChallengeRewardRule reward = GameMaster.instance.MetaRuleset.challengeRewards.Find(r => r.Milestone == milestone);
				ChallengeProgressDivider.RewardState state;
				if (reward == null)
				{
					state = ChallengeProgressDivider.RewardState.Hidden;
				}
				else if (player.CollectedChallengeMilestones.Contains(milestone))
				{
					state = ChallengeProgressDivider.RewardState.Collected;
				}
				else if (player.ChallengeProgress >= milestone)
				{
					state = ChallengeProgressDivider.RewardState.Earned;
				}
				else
				{
					state = ChallengeProgressDivider.RewardState.Unearned;
				}
				// With seven dividers, i = 0 gets offset 2, i = 6 gets -2 and the rest get 0. The
				// first argument is false only for the last divider.
				int popupOffset = i == 0 ? 2 : (i == dividers.Length - 1 ? -2 : 0);
				dividers[i].Initialize(i < dividers.Length - 1, reward, popupOffset, state);
			}
		}
	}
}

/*
 * ClanChestProgressEntry carries one clan member's row, which the clan chest list builds.
 * SetupItemData copies that row into labels and keeps the member, clan payload and coordinator.
 * OnPress later uses these to open the member's profile, and adds clan buttons for leaders and
 * moderators viewing their own clan.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using System;

namespace Dalvodor.Siege.Game
{
	public class ClanChestProgressEntry : VirtualEntryData
	{
		public ClanRank Rank;
		public PlayerProfile Member;
		public ClanInfoPayload ClanInfo;
		public PlayerModelCoordinator Pmc;
		public int Index;
	}

	public class ClanChestProgressEntryUI : VirtualListEntry
	{
		public Text nameLabel;
		public TextMeshProUGUI rankLabel;
		public TextMeshProUGUI indexLabel;
		public TextMeshProUGUI shieldLabel;
		public Color leaderColor;
		public Color moderatorColor;
		private PlayerProfile member;
		private PlayerModelCoordinator pmc;
		private ClanInfoPayload clanInfo;

		public override void SetupItemData(VirtualEntryData data)
		{
			base.SetupItemData(data);
			// The cast yields null for any other data type, and the next dereference would then
			// throw, so callers must pass this entry type.
			ClanChestProgressEntry dataEntry = data as ClanChestProgressEntry;

			member = dataEntry.Member;
			clanInfo = dataEntry.ClanInfo;

			nameLabel.text = member.DisplayName;
			// The localization key is built from the rank's integer value appended to the prefix.
			rankLabel.text = ScriptLocalization.Get(string.Format("ClanRank{0}", (int)dataEntry.Rank));

			// N0 adds group separators and no decimals; for example, 12345 shows as 12,345 under
			// an English culture.
			if (clanInfo.clan.ClanChestProgress.ContainsKey(member.PlayerProfileID))
				shieldLabel.text = clanInfo.clan.ClanChestProgress[member.PlayerProfileID].ToString("N0");
			else
			{
				// With no donation entry, "0" means the member joined at least 7 days before the
				// next reset. Example: with the reset on day 14, a member who joined on day 5
				// shows "0", while one who joined on day 10 shows the placeholder.
				if (clanInfo.clan.ChestNextResetTime != DateTime.MinValue && member.ClanJoinDate <= clanInfo.clan.ChestNextResetTime.AddDays(-7))
					shieldLabel.text = "0";
				else
					shieldLabel.text = "·";
			}

			indexLabel.text = dataEntry.Index.ToString("N0");
			switch (dataEntry.Rank)
			{
				case ClanRank.Leader:
					rankLabel.color = leaderColor;
					nameLabel.color = leaderColor;
					break;
				case ClanRank.Moderator:
					rankLabel.color = moderatorColor;
					nameLabel.color = moderatorColor;
					break;
				default:
					rankLabel.color = Color.white;
					nameLabel.color = Color.white;
					break;
			}

			clanInfo = dataEntry.ClanInfo;
			pmc = dataEntry.Pmc;
		}

		public void OnPress()
		{
			pmc.mainMenu.playerProfileUI.Show(member);
			// Clan buttons appear only when the viewed clan is the player's own and the player's
			// rank in it is Leader or Moderator.
			if (pmc.playerClan != null && clanInfo.clan.id == pmc.playerClan.id)
			{
				var myRank = clanInfo.clan.Members[pmc.player.PublicProfileID];
				if (myRank == ClanRank.Leader || myRank == ClanRank.Moderator)
				{
					pmc.mainMenu.playerProfileUI.ShowClanButtons(pmc);
				}
			}
		}
	}
}

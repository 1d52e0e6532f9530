/*
 * Friendly battle rows of the clan feed. SetupItemData stores the entry data, then fills name,
 * challenge text and age from its SiegeMessage, and UpdateTime can refresh the age later from that
 * stored data. The battle button greys with SpriteManager's shared material or resets with null.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class FriendlyBattleEntryData : VirtualEntryData
	{
		public SiegeMessage Message;
	}

	/// <summary>A member's open challenge to a friendly battle.</summary>
	public class FriendlyBattleMessageUI : VirtualListEntry
	{
		public Text nameLabel;

		public TextMeshProUGUI challengeLabel;

		public TextMeshProUGUI timeLabel;

		public Image battleButtonImage;

		public override void SetupItemData(VirtualEntryData data)
		{
			base.SetupItemData(data);
			SiegeMessage message = ((FriendlyBattleEntryData)data).Message;
			nameLabel.text = message.InitiatingPlayerName;
			challengeLabel.text = message.MessageText;
			UpdateTime();
		}

		public void UpdateTime()
		{
			timeLabel.text = UIStringUtils.TimeAgo(((FriendlyBattleEntryData)data).Message.Timestamp);
		}

		public void SetButtonGreyscale(bool isGreyscale)
		{
			battleButtonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
		}
	}
}

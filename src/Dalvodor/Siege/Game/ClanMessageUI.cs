/*
 * Chat rows of the clan feed. SetupItemData stores the entry data, then fills name, text and age
 * from its SiegeMessage. UpdateTime reads the message back from the stored data, so it works only
 * after SetupItemData has stored data of this type.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ChatMessageEntryData : VirtualEntryData
	{
		public SiegeMessage Message;
	}

	/// <summary>A chat line of the clan feed: who, what and how long ago.</summary>
	public class ClanMessageUI : VirtualListEntry
	{
		public Text nameLabel;

		public Text messageLabel;

		public TextMeshProUGUI timeLabel;

		public override void SetupItemData(VirtualEntryData data)
		{
			base.SetupItemData(data);
			SiegeMessage message = ((ChatMessageEntryData)data).Message;
			nameLabel.text = message.InitiatingPlayerName;
			messageLabel.text = message.MessageText;
			UpdateTime();
		}

		public void UpdateTime()
		{
			timeLabel.text = UIStringUtils.TimeAgo(((ChatMessageEntryData)data).Message.Timestamp);
		}
	}
}

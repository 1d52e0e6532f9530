/*
 * Replay rows of the clan feed, filled from the SiegeMessage in their entry data, with a watch
 * button that can be greyed out. UpdateTime needs SetupItemData to have stored data of this type
 * first.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ReplayMessageEntryData : VirtualEntryData
	{
		public SiegeMessage Message;
	}

	/// <summary>A battle replay shared in the feed.</summary>
	public class ClanReplayMessageUI : VirtualListEntry
	{
		public Text nameLabel;

		public TextMeshProUGUI messageLabel;

		public TextMeshProUGUI timeLabel;

		public Image watchButtonImage;

		public override void SetupItemData(VirtualEntryData data)
		{
			base.SetupItemData(data);
			SiegeMessage message = ((ReplayMessageEntryData)data).Message;
			nameLabel.text = message.InitiatingPlayerName;
			messageLabel.text = message.MessageText;
			UpdateTime();
		}

		public void UpdateTime()
		{
			timeLabel.text = UIStringUtils.TimeAgo(((ReplayMessageEntryData)data).Message.Timestamp);
		}

		public void SetButtonGreyscale(bool isGreyscale)
		{
			// Greying uses SpriteManager's shared material; null puts the image back on its
			// default material.
			watchButtonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
		}
	}
}

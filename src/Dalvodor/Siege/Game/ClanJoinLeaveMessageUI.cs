using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;

namespace Dalvodor.Siege.Game
{
	public class ClanActivityEntryData : VirtualEntryData
	{
		public SiegeMessage Message;
	}

	/// <summary>A clan activity line of the feed, such as a member joining or leaving.</summary>
	public class ClanJoinLeaveMessageUI : VirtualListEntry
	{
		public TextMeshProUGUI activityLabel;

		public override void SetupItemData(VirtualEntryData data)
		{
			base.SetupItemData(data);
			activityLabel.text = ((ClanActivityEntryData)data).Message.MessageText;
		}
	}
}

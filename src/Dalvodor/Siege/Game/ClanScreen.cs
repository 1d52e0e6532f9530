using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>The clan page: the hub, the clan's info, its chest and the clan browser.</summary>
	public class ClanScreen : MonoBehaviour
	{
		public ClanHubUI clanHub;

		public ClanInfoUI clanInfo;

		public ClanChestUI clanChest;

		public GameObject clanBrowser;

		public void ShowClanInfo(ClanInfoPayload payload)
		{
			clanInfo.Show(payload);
		}

		public void ShowClanBrowser()
		{
			clanBrowser.SetActive(true);
			clanHub.Hide();
		}
	}
}

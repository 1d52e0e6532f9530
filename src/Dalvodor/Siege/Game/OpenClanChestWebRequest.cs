using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>Opens this period's clan chest; the server answers with the player, the chest in a slot.</summary>
	public class OpenClanChestWebRequest : SiegeWebRequest
	{
		public void Send()
		{
			Post("/clan/chest/open", new object(), delegate(Player player)
			{
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;
				Player previous = pmc.player;
				pmc.player = player;
				pmc.mainMenu.ShowChestSlots(previous);
				pmc.mainMenu.clanScreen.clanHub.RefreshClanBanner();
				if (pmc.mainMenu.clanScreen.clanChest.gameObject.activeInHierarchy)
				{
					pmc.mainMenu.clanScreen.clanChest.RefreshUI();
				}
			});
		}
	}
}

/*
 * Holds the battle screen's replay popup, which the clan hub also uses.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class BattleScreen : MonoBehaviour
	{
		public ClanReplayPopupUI replayPopup;
	}
}

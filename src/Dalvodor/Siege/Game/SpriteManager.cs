using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The shared sprites, materials and chest prefabs of the menus.
	/// </summary>
	public class SpriteManager : MonoBehaviour
	{
		public static SpriteManager instance;

		public Material grayscaleMat;

		public Sprite checkIcon;

		public Sprite universalCommon;

		public Sprite universalUncommon;

		public Sprite universalRare;

		public Sprite universalTitan;

		public Sprite universalHeroic;

		public Sprite cardIcon;

		/// <summary>By CardRarity.</summary>
		public Color[] cardRarityColor;

		public Sprite chestIcon;

		public Sprite gemIcon;

		public Sprite goldIcon;

		public Sprite dustIcon;

		/// <summary>By CardId.</summary>
		public Sprite[] cardSprites;

		public Sprite gemCardSprite;

		public Sprite goldCardSprite;

		public Sprite dustCardSprite;

		public List<Sprite> clanIcons;

		public List<Sprite> clanBorders;

		public List<Sprite> clanBackgrounds;

		/// <summary>By ChestId.</summary>
		public ChestUI[] chestPrefabs;

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Puts a copy of the chest's prefab in current's parent and place, destroys current and returns the copy.
		/// </summary>
		public ChestUI ReplaceChestUI(ChestId chestId, int tier, ChestUI current)
		{
			ChestUI chest = Instantiate(chestPrefabs[(int)chestId], current.transform.parent);
			chest.transform.localPosition = current.transform.localPosition;
			chest.transform.localScale = current.transform.localScale;
			Destroy(current.gameObject);
			return chest;
		}
	}
}

/*
 * Switches a chest graphic between its open and closed images and a grayscale look. The getters
 * read the closed image. SetGrayscale records isGray, puts SpriteManager's grayscale material on
 * the closed image or clears it, and hides or shows the disableWhenGray objects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ChestUI : MonoBehaviour
	{

		public GameObject imageOpen;
		public GameObject imageClosed;
		public GameObject[] disableWhenGray;

		public bool isGray { get; set; }

		public void ShowChestOpen()
		{
			imageClosed.SetActive(false);
			imageOpen.SetActive(true);
		}
		public void ShowChestClosed()
		{
			imageClosed.SetActive(true);
			imageOpen.SetActive(false);
		}
		public Sprite GetImageSprite()
		{
			return imageClosed.GetComponent<Image>().sprite;
		}
		public Image GetImage()
		{
			return imageClosed.GetComponent<Image>();
		}
		public void SetGrayscale(bool setGray)
		{

			if (setGray == true)
			{
				isGray = true;

				GetImage().material = SpriteManager.instance.grayscaleMat;
				foreach (GameObject _go in disableWhenGray)
				{
					_go.SetActive(false);
				}
			}
			else
			{
				isGray = false;

				GetImage().material = null;
				foreach (GameObject _go in disableWhenGray)
				{
					_go.SetActive(true);
				}
			}
		}
	}
}

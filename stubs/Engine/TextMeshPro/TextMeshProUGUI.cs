// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI (not TextMeshPro): a text label, nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : Graphic
	{
		public string text = string.Empty;
	}
}

// Stand-in for TextMeshPro's UI label (TMPro.TextMeshProUGUI): a Graphic holding its text.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : Graphic
	{
		public string text { get; set; } = "";
	}
}

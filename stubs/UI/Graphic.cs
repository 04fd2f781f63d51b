// Stand-in for UnityEngine.UI's graphics (Graphic, Text, Image, RawImage): they hold what they show.

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		internal bool contains(Vector2 screenPoint)
		{
			RectTransform rt = rectTransform;
			return rt != null && rt.rect.Contains(rt.InverseTransformPoint(screenPoint));
		}
	}

	public class Text : Graphic
	{
		string m_text = "";
		public string text { get { return m_text; } set { m_text = value ?? ""; } }
	}

	public class Image : Graphic
	{
		float m_fillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
		public void SetNativeSize()
		{
			if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
		public void SetNativeSize()
		{
			if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}
}

// Stand-in for the Unity engine's UI graphics (Graphic, Text, Image): they hold what would be drawn; CrossFadeAlpha fades the canvas alpha over time.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		[NonSerialized] float fadeFrom = 1, fadeTo = 1, fadeStart, fadeDuration;
		[NonSerialized] bool fadeRealTime;
		float FadeClock { get { return fadeRealTime ? Time.realtimeSinceStartup : Time.time; } }
		// The renderer's alpha that CrossFadeAlpha animates (separate from color.a, as in the engine).
		public float CanvasAlpha { get { return fadeDuration <= 0 ? fadeTo : Mathf.Lerp(fadeFrom, fadeTo, Mathf.Clamp01((FadeClock - fadeStart) / fadeDuration)); } }

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			fadeFrom = CanvasAlpha;
			fadeTo = alpha;
			fadeDuration = duration;
			fadeRealTime = ignoreTimeScale;
			fadeStart = FadeClock;
		}
	}

	public class Text : Graphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] int m_FontSize = 14;
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
	}

	public class Image : Graphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1;
		[NonSerialized] Sprite m_OverrideSprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}
}

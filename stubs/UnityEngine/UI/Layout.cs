// Stand-in for the Unity engine's UI layout and scrolling components: plain holders of their settings (no layout is computed).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		float m_Vertical = 1;
		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public float verticalNormalizedPosition { get { return m_Vertical; } set { m_Vertical = value; } }
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_PreferredHeight = -1;
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	public class VerticalLayoutGroup : UIBehaviour { }
	public class GridLayoutGroup : UIBehaviour { }

	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
	}
}

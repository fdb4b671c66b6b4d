// Stand-in for the Unity engine's CanvasGroup: group alpha and interactability; Selectable.IsInteractable honours the latter.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1;
		[SerializeField] bool m_Interactable = true;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}
}

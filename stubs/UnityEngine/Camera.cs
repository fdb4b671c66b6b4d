// Stand-in for the Unity engine's Camera: holds its clear colour; Camera.main is the first active, enabled camera in the scene.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }

		public static Camera main
		{
			get
			{
				foreach (var go in EngineLoop.AllObjects)
				{
					if (!go || !go.activeInHierarchy) continue;
					var c = go.GetComponent<Camera>();
					if (c && c.enabled) return c;
				}
				return null;
			}
		}
	}
}

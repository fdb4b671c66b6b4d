// Stand-in for the Unity engine's Android Java bridge: there is no Java here, so an AndroidJavaObject is only a handle that builds nothing.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }
	}
}

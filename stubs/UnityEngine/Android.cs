// Stand-in for the Unity engine's Android Java bridge: no Java here; the object records which Java class it would have built and with what arguments.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public string ClassName { get; private set; }
		public object[] Args { get; private set; }
		public AndroidJavaObject(string className, params object[] args)
		{
			ClassName = className;
			Args = args;
		}
	}
}

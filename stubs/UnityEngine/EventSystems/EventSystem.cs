// Stand-in for the Unity engine's event system: the current EventSystem, event data, and ExecuteEvents calling handler interfaces on a target's components.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;
		public static EventSystem current
		{
			get
			{
				// Creates one when none exists; Unity's current returns null in that case.
				if (!s_Current) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
				return s_Current;
			}
		}
		public GameObject currentSelectedGameObject { get; set; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (!target) return false;
			var handlers = new List<T>();
			foreach (var c in target.components.ToArray())
				if (c is T h && !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
			foreach (var h in handlers) functor(h, eventData);
			return handlers.Count > 0;
		}
	}
}

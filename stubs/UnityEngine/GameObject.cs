// Stand-in for the Unity engine's GameObject: components, activation with lifecycle propagation, tags, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true, inHierarchy, dontDestroy;
		/// <summary>
		/// A plain field that takes any string; Unity throws when it is set to a tag that is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform), true) { }

		internal GameObject(string name, Type transformType, bool active)
		{
			objName = name;
			inHierarchy = active;
			transform = (Transform)AddRaw(transformType);
			EngineLoop.all.Add(this);
		}

		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return inHierarchy; } }

		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			selfActive = value;
			RefreshActive();
		}

		internal void RefreshActive()
		{
			var p = transform.parent;
			bool now = selfActive && (p == null || p.gameObject.inHierarchy) && !destroyed;
			if (now == inHierarchy) return;
			inHierarchy = now;
			foreach (var c in components.ToArray())
			{
				if (inHierarchy != now) return;
				if (c is Behaviour b && !b.destroyed) { if (now) b.Activated(); else b.Deactivated(); }
			}
			foreach (var child in transform.children.ToArray()) child.gameObject.RefreshActive();
		}

		internal Component AddRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is Behaviour b) EngineLoop.behaviours.Add(b);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type.IsInstanceOfType(transform)) return transform;
			if (type == typeof(RectTransform))
			{
				var old = transform;
				components.Remove(old);
				transform = (Transform)AddRaw(type);
				components.Remove(transform);
				components.Insert(0, transform);
				transform.ReplaceOf(old);
				old.destroyed = true;
				return transform;
			}
			var c = AddRaw(type);
			if (inHierarchy && c is Behaviour b) b.Activated();
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components) if (c is T t && !c.destroyed) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !inHierarchy) return default(T);
			var own = GetComponent<T>();
			if (own != null) return own;
			foreach (var child in transform.children)
			{
				var r = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (r != null) return r;
			}
			return default(T);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			Collect(type, includeInactive, list);
			return list.ToArray();
		}

		void Collect(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !inHierarchy) return;
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			foreach (var child in transform.children) child.gameObject.Collect(type, includeInactive, list);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (inHierarchy)
				foreach (var c in components.ToArray())
				{
					if (!(c is Behaviour) || c.destroyed) continue;
					var m = FindMessageMethod(c.GetType(), methodName, value);
					if (m == null) continue;
					received = true;
					EngineLoop.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
				}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		static MethodInfo FindMessageMethod(Type type, string name, object value)
		{
			for (var t = type; t != typeof(Behaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0 || ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
						return m;
				}
			return null;
		}
	}
}

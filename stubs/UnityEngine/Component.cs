// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: lifecycle by reflection, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject { get { return go; } internal set { go = value; } }
		public Transform transform { get { return go.transform; } }
		/// <summary>
		/// Compares against any string; Unity reports an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string t) { return go.tag == t; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
	}

	public class Behaviour : Component
	{
		internal sealed class Callbacks
		{
			public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDisable, OnDestroy;
		}
		static readonly Dictionary<Type, Callbacks> cache = new Dictionary<Type, Callbacks>();

		bool isEnabled = true;
		[NonSerialized] internal bool awoken, started;
		[NonSerialized] Callbacks cb;

		internal Callbacks CB
		{
			get
			{
				if (cb != null) return cb;
				var type = GetType();
				if (!cache.TryGetValue(type, out cb))
				{
					cb = new Callbacks();
					foreach (var f in typeof(Callbacks).GetFields()) f.SetValue(cb, Find(type, f.Name));
					cache[type] = cb;
				}
				return cb;
			}
		}

		static MethodInfo Find(Type type, string name)
		{
			for (var t = type; t != typeof(Behaviour); t = t.BaseType)
			{
				var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (go.inHierarchy && awoken && !destroyed) EngineLoop.Call(this, value ? CB.OnEnable : CB.OnDisable);
			}
		}

		public bool isActiveAndEnabled { get { return isEnabled && go.inHierarchy; } }

		internal void Activated()
		{
			if (!awoken)
			{
				awoken = true;
				EngineLoop.Call(this, CB.Awake);
			}
			if (isEnabled && go.inHierarchy && !destroyed) EngineLoop.Call(this, CB.OnEnable);
		}

		internal void Deactivated()
		{
			if (isEnabled && awoken) EngineLoop.Call(this, CB.OnDisable);
			(this as MonoBehaviour)?.StopAllCoroutines();
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.inHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			EngineLoop.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in EngineLoop.coroutines) if (ReferenceEquals(c.owner, this) && c.root == routine) c.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in EngineLoop.coroutines) if (ReferenceEquals(c.owner, this)) c.done = true;
		}
	}
}

// Stand-in for the Unity engine's Object: names, destroyed-is-null semantics, Instantiate (hierarchy clone), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal string objName = "";
		[NonSerialized] internal bool destroyed;

		public string name
		{
			// Reading the name of a destroyed object still works here, while Unity throws a
			// MissingReferenceException.
			get { return this is Component c ? c.gameObject.objName : objName; }
			set { if (this is Component c) c.gameObject.objName = value; else objName = value; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object x ? this == x : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object o) { if (!IsNull(o)) EngineLoop.destroyQueue.Add(o); }

		public static void DontDestroyOnLoad(Object o)
		{
			var go = o as GameObject ?? (o as Component)?.gameObject;
			// A child object marks its whole root here, while Unity applies DontDestroyOnLoad only
			// to root objects and only warns for a child.
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in EngineLoop.all)
				if (go.activeInHierarchy)
					foreach (var c in go.components)
						if (c is T t && !c.destroyed) return t;
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (IsNull(src)) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			var clone = CloneTree(src, null, map);
			clone.objName = src.objName + "(Clone)";
			foreach (var kv in map)
				if (kv.Key is Component sc) CopyFields(sc, kv.Value, sc.GetType(), map);
			clone.RefreshActive();
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.objName, src.transform.GetType(), false);
			go.tag = src.tag;
			go.selfActive = src.selfActive;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null) go.transform.Attach(parent, -1);
			foreach (var c in src.components)
				if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());
			foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		static bool EngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
		{
			bool engine = EngineType(type);
			for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly && !engine) continue;
					if (!EngineType(t) && (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || typeof(Delegate).IsAssignableFrom(f.FieldType))) continue;
					var v = CopyValue(f.GetValue(src), map);
					if (v != Skip) f.SetValue(dst, v);
				}
		}

		static readonly object Skip = new object();

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Delegate d)
			{
				Delegate res = null;
				foreach (var one in d.GetInvocationList())
					res = Delegate.Combine(res, one.Target is Object t && map.TryGetValue(t, out var mt)
						? Delegate.CreateDelegate(one.GetType(), mt, one.Method) : one);
				return res;
			}
			var type = v.GetType();
			if (v is Array a)
			{
				var na = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { var x = CopyValue(a.GetValue(i), map); na.SetValue(x == Skip ? a.GetValue(i) : x, i); }
				return na;
			}
			if (v is IList l && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(type);
				foreach (var e in l) { var x = CopyValue(e, map); nl.Add(x == Skip ? e : x); }
				return nl;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
			{
				var n = Activator.CreateInstance(type, true);
				CopyFields(v, n, type, map);
				return n;
			}
			return Skip;
		}
	}
}

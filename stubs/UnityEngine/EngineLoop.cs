// Stand-in for the Unity engine's player loop: frames, lifecycle calls, coroutines, end-of-frame destroy, scene loads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static float fixedTime;
		static bool quitBroadcast;

		public static bool QuitRequested { get; set; }
		public static event Action FrameUpdate;
		public static event Action BeforeGUI;
		public static event Action OnReset;

		public static List<GameObject> AllObjects { get { return new List<GameObject>(all); } }
		public static IEnumerable<GameObject> RootObjects { get { return all.Where(g => g.transform.parent == null).ToList(); } }

		public static void Post(Action a) { posted.Enqueue(a); }

		public static void RunFrame()
		{
			Time.NextFrame();
			Input.NextFrame();
			for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--) Call(a);
			var snap = behaviours.ToArray();
			foreach (var b in snap)
				if (!b.started && !b.destroyed && b.isActiveAndEnabled)
				{
					b.started = true;
					var m = b.CB.Start;
					if (m != null && Call(b, m) is System.Collections.IEnumerator e && b is MonoBehaviour mb && mb.gameObject.inHierarchy)
						mb.StartCoroutine(e);
				}
			for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
				Each(snap, b => b.CB.FixedUpdate);
			Each(snap, b => b.CB.Update);
			foreach (var c in coroutines.ToArray())
				if (c.Ready && c.owner.gameObject.inHierarchy) c.Step();
			coroutines.RemoveAll(c => c.done);
			if (FrameUpdate != null) Call(FrameUpdate);
			Each(snap, b => b.CB.LateUpdate);
			if (BeforeGUI != null) Call(BeforeGUI);
			// OnGUI runs once per frame here, whereas Unity calls it for each GUI event, at least
			// a layout and a repaint pass.
			Each(snap, b => b.CB.OnGUI);
			while (destroyQueue.Count > 0)
			{
				var o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
			if (SceneManager.pending != null)
			{
				var scene = SceneManager.pending;
				SceneManager.pending = null;
				foreach (var g in RootObjects) if (!g.dontDestroy) DestroyNow(g);
				if (SceneManager.SceneBuilder != null) Call(() => SceneManager.SceneBuilder(scene));
			}
			if (QuitRequested && !quitBroadcast)
			{
				quitBroadcast = true;
				Broadcast("OnApplicationQuit", null);
			}
		}

		static void Each(Behaviour[] snap, Func<Behaviour, MethodInfo> pick)
		{
			foreach (var b in snap)
				if (b.started && !b.destroyed && b.isActiveAndEnabled)
				{
					var m = pick(b);
					if (m != null) Call(b, m);
				}
		}

		public static void SendMessageTo(string objectName, string method, object arg, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			var go = all.FirstOrDefault(g => g.activeInHierarchy && g.name == objectName);
			if (go == null) Debug.LogWarning("SendMessage: object " + objectName + " not found!");
			else go.SendMessage(method, arg, options);
		}

		public static void Broadcast(string method, object arg)
		{
			foreach (var go in all.ToArray())
				if (go.activeInHierarchy && !go.destroyed) go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
		}

		// A new start in the same process: the closing game gets OnApplicationQuit first, as Unity sends it when a game closes.
		public static void Reset()
		{
			if (!quitBroadcast) Broadcast("OnApplicationQuit", null);
			foreach (var g in RootObjects) DestroyNow(g);
			all.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			while (posted.TryDequeue(out _)) { }
			SceneManager.pending = null;
			QuitRequested = quitBroadcast = false;
			fixedTime = 0;
			Time.Restart();
			Input.Clear();
			Resources.registry.Clear();
			Application.OpenedUrls.Clear();
			PlayerPrefs.Unload();
			if (OnReset != null) Call(OnReset);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				go.transform.Attach(null, -1);
				DestroyTree(go);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Cannot destroy " + o.name + ".");
			else if (o is Component c)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (var c in go.components.ToArray()) DestroyComponent(c);
			go.destroyed = true;
			go.inHierarchy = false;
			go.transform.destroyed = true;
			all.Remove(go);
			foreach (var child in go.transform.children.ToArray()) if (!child.gameObject.destroyed) DestroyTree(child.gameObject);
		}

		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b && !b.destroyed)
			{
				if (b.go.inHierarchy) b.Deactivated();
				if (b.awoken) Call(b, b.CB.OnDestroy);
				behaviours.Remove(b);
			}
			if (!(c is Transform)) c.destroyed = true;
		}

		internal static object Call(Component target, MethodInfo m, object[] args = null)
		{
			if (m == null) return null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		static void Call(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}

// Stand-in for the Unity engine's Transform and RectTransform: hierarchy, sibling order, local values, UI rect values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		Vector3 euler;

		public Transform parent { get { return parentT; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Transform root
		{
			get { var t = this; while (t.parentT != null) t = t.parentT; return t; }
		}

		public Vector3 localEulerAngles
		{
			get { return euler; }
			set { euler = new Vector3(Mathf.Repeat(value.x, 360), Mathf.Repeat(value.y, 360), Mathf.Repeat(value.z, 360)); }
		}

		public Vector3 eulerAngles
		{
			// World rotation here is the plain sum of Euler angles and is not wrapped into 0 to
			// 360, and world position ignores rotation, while Unity composes rotations as
			// quaternions.
			get { return parentT == null ? euler : parentT.eulerAngles + euler; }
			set { localEulerAngles = parentT == null ? value : value - parentT.eulerAngles; }
		}

		public void Rotate(Vector3 eulers) { localEulerAngles = euler + eulers; }

		Vector3 WorldScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.WorldScale, localScale); } }
		Vector3 WorldPosition { get { return parentT == null ? localPosition : parentT.WorldPosition + Vector3.Scale(parentT.WorldScale, localPosition); } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			Vector3 pos = WorldPosition, scale = WorldScale, rot = eulerAngles;
			Attach(p, -1);
			if (worldPositionStays)
			{
				var ps = p == null ? Vector3.one : p.WorldScale;
				var pp = p == null ? Vector3.zero : p.WorldPosition;
				localPosition = Vector3.Div(pos - pp, ps);
				localScale = Vector3.Div(scale, ps);
				eulerAngles = rot;
			}
			gameObject.RefreshActive();
		}

		internal void Attach(Transform p, int index)
		{
			parentT?.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Insert(index < 0 ? p.children.Count : index, this);
		}

		internal void ReplaceOf(Transform old)
		{
			localPosition = old.localPosition;
			localScale = old.localScale;
			euler = old.euler;
			children = old.children;
			foreach (var c in children) c.parentT = this;
			if (old.parentT != null) { parentT = old.parentT; parentT.children[parentT.children.IndexOf(old)] = this; }
		}

		public void SetAsFirstSibling() { if (parentT != null) Attach(parentT, 0); }
		public void SetAsLastSibling() { if (parentT != null) Attach(parentT, -1); }

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			// These offsets assume that the anchors and the pivot sit at the centre, while Unity
			// measures offsetMin and offsetMax from the anchors.
			get { return anchoredPosition - sizeDelta * 0.5f; }
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += d * 0.5f; }
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + sizeDelta * 0.5f; }
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * 0.5f; }
		}

		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}
}

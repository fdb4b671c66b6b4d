// Stand-in for the DOTween tweening library (DG.Tweening): tweens and sequences advanced by the engine's frame time (EngineLoop.FrameUpdate) that set the values they animate, then fire their callbacks; PlayAll / PauseAll.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	/// <summary>
	/// Only three ease types exist in this stub; DOTween has many more, such as InQuad and
	/// InOutSine.
	/// </summary>
	public enum Ease { Linear, OutQuad, OutBack }

	public abstract class Tween
	{
		internal float duration, position;
		internal bool playing = true, fresh = true, complete, killed;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;

		internal Tween() => DOTween.Add(this);

		// Moves to local time t (never past the end); on reaching the end fires OnComplete once.
		internal void Goto(float t)
		{
			if (complete || killed) return;
			position = Math.Min(t, duration);
			Apply(position);
			if (position >= duration && !killed)
			{
				complete = true;
				if (onComplete != null) onComplete();
			}
		}

		internal abstract void Apply(float t);
	}

	public class Tweener : Tween
	{
		readonly UnityEngine.Object target;
		readonly Func<Action<float>> begin;
		Action<float> set;

		// begin reads the start value when the tween starts and returns the setter for eased progress 0..1.
		internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
		{
			this.target = target;
			this.duration = duration;
			this.begin = begin;
		}

		internal override void Apply(float t)
		{
			if (!target) { killed = true; return; }
			if (set == null) set = begin();
			set(Evaluate(duration <= 0 ? 1 : t / duration));
		}

		float Evaluate(float p)
		{
			switch (ease)
			{
				case Ease.Linear: return p;
				case Ease.OutBack: const float s = 1.70158f; p -= 1; return p * p * ((s + 1) * p + s) + 1;
				default: return 1 - (1 - p) * (1 - p);
			}
		}
	}

	public class Sequence : Tween
	{
		class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
		// Nested tweens and callbacks at their start times, in start order.
		readonly List<Item> items = new List<Item>();

		internal void Add(float at, Tween t, TweenCallback c)
		{
			if (t != null) DOTween.Remove(t);
			int i = items.Count;
			while (i > 0 && items[i - 1].at > at) i--;
			items.Insert(i, new Item { at = at, tween = t, callback = c });
			duration = Math.Max(duration, at + (t?.duration ?? 0));
		}

		internal override void Apply(float t)
		{
			foreach (var i in items.ToArray())
			{
				if (t < i.at) break;
				if (i.tween != null) i.tween.Goto(t - i.at);
				else if (!i.fired) { i.fired = true; i.callback(); }
			}
		}
	}

	public static class DOTween
	{
		static readonly List<Tween> active = new List<Tween>();

		internal static void Add(Tween t)
		{
			if (active.Count == 0)
			{
				EngineLoop.FrameUpdate -= Update;
				EngineLoop.FrameUpdate += Update;
				EngineLoop.OnReset -= active.Clear;
				EngineLoop.OnReset += active.Clear;
			}
			active.Add(t);
		}

		internal static void Remove(Tween t) => active.Remove(t);

		// A new tween starts on the next frame update, at time 0.
		static void Update()
		{
			foreach (var t in active.ToArray())
			{
				if (!t.playing) continue;
				t.Goto(t.fresh ? 0 : t.position + Time.deltaTime);
				t.fresh = false;
				if (t.complete || t.killed) active.Remove(t);
			}
		}

		public static Sequence Sequence() => new Sequence();
		/// <summary>
		/// PlayAll and PauseAll return nothing here; in DOTween they return the number of tweens
		/// they affected.
		/// </summary>
		public static void PlayAll() { foreach (var t in active) t.playing = true; }
		public static void PauseAll() { foreach (var t in active) t.playing = false; }
	}

	public static class TweenSettingsExtensions
	{
		public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t, null); return s; }
		public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
		public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t, null); return s; }
		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s.Add(atPosition, null, callback); return s; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
	}

	public static class ShortcutExtensions
	{
		static float Lerp(float a, float b, float p) => a + (b - a) * p;

		public static Tweener DOColor(this Camera target, Color endValue, float duration) => new Tweener(target, duration, () =>
		{
			var a = target.backgroundColor;
			return p => target.backgroundColor = new Color(Lerp(a.r, endValue.r, p), Lerp(a.g, endValue.g, p), Lerp(a.b, endValue.b, p), Lerp(a.a, endValue.a, p));
		});

		public static Tweener DOFade(this Image target, float endValue, float duration) => Fade(target, endValue, duration);
		public static Tweener DOFade(this Text target, float endValue, float duration) => Fade(target, endValue, duration);

		static Tweener Fade(Graphic target, float endValue, float duration) => new Tweener(target, duration, () =>
		{
			float a = target.color.a;
			return p => { var c = target.color; c.a = Lerp(a, endValue, p); target.color = c; };
		});

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) => new Tweener(target, duration, () =>
		{
			var a = target.anchoredPosition;
			return p =>
			{
				var v = new Vector2(Lerp(a.x, endValue.x, p), Lerp(a.y, endValue.y, p));
				target.anchoredPosition = snapping ? new Vector2(MathF.Round(v.x), MathF.Round(v.y)) : v;
			};
		});

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) => new Tweener(target, duration, () =>
		{
			var a = target.localScale;
			return p => target.localScale = new Vector3(Lerp(a.x, endValue.x, p), Lerp(a.y, endValue.y, p), Lerp(a.z, endValue.z, p));
		});
	}
}

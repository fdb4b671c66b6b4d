// Stand-in for the Unity engine's coroutine types: Coroutine, WaitForSeconds, CustomYieldInstruction.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// Unlike Unity's, this class does not implement IEnumerator.
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object wait;
		float resumeAt;
		int lastFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
		}

		internal bool Ready
		{
			get
			{
				if (done || lastFrame == Time.frameCount) return false;
				if (wait is WaitForSeconds) return Time.time >= resumeAt;
				if (wait is CustomYieldInstruction cy) return !cy.keepWaiting;
				if (wait is Coroutine co) return co.done;
				return true;
			}
		}

		internal void Step()
		{
			lastFrame = Time.frameCount;
			while (!done)
			{
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				wait = top.Current;
				if (wait is IEnumerator nested) { stack.Push(nested); continue; }
				if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
		}
	}
}

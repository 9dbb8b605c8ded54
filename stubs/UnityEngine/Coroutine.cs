// Engine stand-in: a running coroutine, stepped each frame after Update. It waits on null (one frame),
// WaitForSeconds, a WWW until done, or runs a nested IEnumerator.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Coroutine {
		MonoBehaviour owner;
		Stack<IEnumerator> routines = new Stack<IEnumerator>();
		object waitingFor;
		float waitStart;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			routines.Push(routine);
		}

		/// <summary>
		/// Goes on once what it waits for is over; it stops with its object.
		/// </summary>
		internal void Resume() {
			if (owner.destroyed || !owner.gameObject.activeInHierarchy) {
				StandIn.coroutines.Remove(this);
				return;
			}
			WaitForSeconds wait = waitingFor as WaitForSeconds;
			if (wait != null && Time.time - waitStart < wait.seconds) {
				return;
			}
			WWW www = waitingFor as WWW;
			if (www != null && !www.isDone) {
				return;
			}
			Step();
		}

		internal void Step() {
			while (routines.Count > 0) {
				bool goesOn;
				try {
					goesOn = routines.Peek().MoveNext();
				} catch (Exception e) {
					Debug.Log(e);
					routines.Clear();
					break;
				}
				if (!goesOn) {
					routines.Pop();
					continue;
				}
				waitingFor = routines.Peek().Current;
				if (waitingFor is IEnumerator) {
					routines.Push((IEnumerator)waitingFor);
					continue;
				}
				waitStart = Time.time;
				return;
			}
			StandIn.coroutines.Remove(this);
		}
	}
}

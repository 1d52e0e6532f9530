// Stand-in for the engine's frame loop (not the engine): EngineLoop is the stand-in's own entry point that
// the host calls for each frame; Time, coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>
		/// Runs one frame: Start, Update, coroutines, LateUpdate, OnGUI and the tweens, with time advanced by deltaTime.
		/// </summary>
		public static void Tick(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			// There is no time scale: time and unscaledTime always advance by the same deltaTime,
			// so the two kinds of wait differ only in the clock they read, whereas Unity's
			// Time.timeScale slows or stops time but not unscaledTime.
			Time.time += deltaTime;
			Time.unscaledTime += deltaTime;
			Input.BeginFrame();
			Behaviour[] behaviours = Behaviour.all.ToArray();
			foreach (Behaviour behaviour in behaviours)
			{
				if (!behaviour.started && behaviour.isActiveAndEnabled)
				{
					behaviour.started = true;
					behaviour.Call("Start");
				}
			}
			Run(behaviours, "Update");
			foreach (Coroutine coroutine in Coroutine.running.ToArray())
			{
				if (coroutine.IsReady())
					coroutine.Step();
			}
			Run(behaviours, "LateUpdate");
			Run(behaviours, "OnGUI");
			DG.Tweening.DOTween.Update(deltaTime);
			Input.EndFrame();
		}

		static void Run(Behaviour[] behaviours, string method)
		{
			foreach (Behaviour behaviour in behaviours)
			{
				if (behaviour.started && behaviour.isActiveAndEnabled)
					behaviour.Call(method);
			}
		}

		/// <summary>
		/// Destroys every object and clears the engine's statics, PlayerPrefs and input; for tests.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray())
			{
				if (go.transform.parent == null && !go.destroyed)
					Object.Destroy(go);
			}
			GameObject.all.Clear();
			Behaviour.all.Clear();
			Coroutine.running.Clear();
			DG.Tweening.DOTween.Clear();
			EventSystems.EventSystem.current = null;
			I2.Loc.ScriptLocalization.Clear();
			PlayerPrefs.DeleteAll();
			Input.Clear();
			Time.time = 0f;
			Time.unscaledTime = 0f;
			Time.deltaTime = 0f;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSecondsRealtime(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();
		internal readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		int lastStepFrame;
		float resumeTime;
		bool realtime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool IsReady()
		{
			if (!running.Contains(this) || Time.frameCount <= lastStepFrame)
				return false;
			return (realtime ? Time.unscaledTime : Time.time) >= resumeTime;
		}

		internal void Step()
		{
			lastStepFrame = Time.frameCount;
			if (!routine.MoveNext())
			{
				Stop();
				return;
			}
			realtime = routine.Current is WaitForSecondsRealtime;
			// Any other yielded value, a nested Coroutine included, resumes on the next frame; in
			// Unity, yielding a Coroutine waits until that coroutine has finished.
			if (routine.Current is WaitForSeconds wait)
				resumeTime = Time.time + wait.seconds;
			else if (routine.Current is WaitForSecondsRealtime realtimeWait)
				resumeTime = Time.unscaledTime + realtimeWait.seconds;
			else
				resumeTime = 0f;
		}

		internal void Stop()
		{
			running.Remove(this);
		}
	}
}

// Stand-in for the engine's Component, Behaviour and MonoBehaviour (not the engine): life-cycle methods
// are called by name, through reflection on the most derived type that declares them, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] public GameObject gameObject;

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public RectTransform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		internal virtual void Kill()
		{
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal static readonly List<Behaviour> all = new List<Behaviour>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		bool isEnabled = true;
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (awoken && gameObject.wasActiveInHierarchy)
					Call(value ? "OnEnable" : "OnDisable");
			}
		}

		internal bool isActiveAndEnabled
		{
			get { return awoken && isEnabled && !destroyed && gameObject.activeInHierarchy; }
		}

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Call("Awake");
			}
			if (isEnabled && !destroyed)
				Call("OnEnable");
		}

		internal void Deactivate()
		{
			if (isEnabled && awoken)
				Call("OnDisable");
			(this as MonoBehaviour)?.StopAllCoroutines();
		}

		internal override void Kill()
		{
			if (gameObject.wasActiveInHierarchy)
				Deactivate();
			if (awoken)
				Call("OnDestroy");
			(this as MonoBehaviour)?.StopAllCoroutines();
			destroyed = true;
			all.Remove(this);
		}

		internal void Call(string method)
		{
			Type type = GetType();
			if (!methods.TryGetValue((type, method), out MethodInfo info))
			{
				for (Type t = type; t != null && info == null; t = t.BaseType)
					info = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				methods[(type, method)] = info;
			}
			if (info == null)
				return;
			try
			{
				info.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				// An exception thrown by Awake, Update or any other message is rethrown here to
				// whoever started the frame or the call, which ends that frame; Unity logs such an
				// exception and goes on calling the other scripts.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			Coroutine.running.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(Coroutine coroutine)
		{
			if (coroutine != null)
				coroutine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine coroutine in Coroutine.running.ToArray())
			{
				if (coroutine.owner == this)
					coroutine.Stop();
			}
		}
	}
}

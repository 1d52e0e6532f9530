// Stand-in for the engine's input (not the engine): the host queues a tap or a key press with Input.Tap and
// Input.PressKey (stand-in only); it is seen during the next frame. There is no touch screen.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum KeyCode
	{
		Return = 13,
		Escape = 27
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public TouchPhase phase;
	}

	public static class Input
	{
		static bool tapQueued;
		static bool tapNow;
		static HashSet<KeyCode> keysQueued = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
		static readonly List<Touch> touches = new List<Touch>();

		public static int touchCount
		{
			get { return touches.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && tapNow;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysNow.Contains(key);
		}

		/// <summary>Stand-in only: the mouse button goes up during the next frame, and the selection is cleared.</summary>
		public static void Tap()
		{
			tapQueued = true;
		}

		/// <summary>Stand-in only: the key is down during the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			keysQueued.Add(key);
		}

		internal static void BeginFrame()
		{
			tapNow = tapQueued;
			tapQueued = false;
			keysNow = keysQueued;
			keysQueued = new HashSet<KeyCode>();
			if (tapNow && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(null);
		}

		internal static void EndFrame()
		{
			tapNow = false;
			keysNow.Clear();
		}

		internal static void Clear()
		{
			tapQueued = false;
			keysQueued.Clear();
			EndFrame();
		}
	}

	public class TouchScreenKeyboard
	{
		public static bool hideInput;
		public string text;
		public bool done;
		public bool wasCanceled;

		public static TouchScreenKeyboard Open(string text)
		{
			return new TouchScreenKeyboard { text = text };
		}
	}
}

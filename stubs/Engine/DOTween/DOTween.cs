// Stand-in for DOTween's DG.Tweening (not DOTween): tweens and sequences that advance with game time each
// frame (EngineLoop.Tick), linearly whatever the ease; loops repeat (-1 forever, Yoyo reverses), a punch ends
// where it started, OnComplete runs at the end, and a killed tween stays where it is.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only four of DOTween's ease names exist in this stub.
	/// </summary>
	public enum Ease
	{
		Linear,
		OutCubic,
		OutBack,
		OutQuint
	}

	/// <summary>
	/// This stub has no Incremental loop type, which DOTween has.
	/// </summary>
	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public static class DOTween
	{
		internal static readonly List<Tween> active = new List<Tween>();

		public static Sequence Sequence()
		{
			return Track(new Sequence());
		}

		internal static T Track<T>(T tween) where T : Tween
		{
			active.Add(tween);
			return tween;
		}

		internal static void Update(float deltaTime)
		{
			foreach (Tween tween in active.ToArray())
			{
				if (!tween.killed && tween.isPlaying)
					tween.Advance(deltaTime);
			}
		}

		/// <summary>
		/// DOTween's Clear kills every tween. This one only empties the list, so the tweens stop
		/// advancing but are not marked as killed.
		/// </summary>
		internal static void Clear()
		{
			active.Clear();
		}
	}

	public abstract class Tween
	{
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool isRelative;
		internal bool isPlaying = true;
		internal bool killed;
		internal TweenCallback onComplete;
		float elapsed;

		/// <summary>The length of one run of all its loops, or of one loop when it loops forever.</summary>
		internal float RunLength
		{
			get { return loops < 0 ? duration : duration * loops; }
		}

		/// <summary>Puts the target where it stands at this point of one loop (0 to duration).</summary>
		internal abstract void Goto(float position);

		/// <summary>Puts the target where it stands this long after the start, loops included.</summary>
		internal void Render(float time)
		{
			if (duration <= 0f)
			{
				Goto(0f);
				return;
			}
			int loop = (int)(time / duration);
			float position = time - loop * duration;
			if (loops >= 0 && loop >= loops)
			{
				loop = loops - 1;
				position = duration;
			}
			Goto(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - position : position);
		}

		internal void Advance(float deltaTime)
		{
			elapsed += deltaTime;
			Render(elapsed);
			if (loops >= 0 && elapsed >= duration * loops)
				Finish();
		}

		void Finish()
		{
			killed = true;
			DOTween.active.Remove(this);
			if (onComplete != null)
				onComplete();
		}

		public void Kill(bool complete = false)
		{
			if (killed)
				return;
			if (complete)
			{
				Render(RunLength);
				Finish();
			}
			killed = true;
			DOTween.active.Remove(this);
		}
	}

	public sealed class Tweener : Tween
	{
		readonly Func<Vector3> getter;
		readonly Action<Vector3> setter;
		readonly Vector3 endValue;
		readonly bool punch;
		bool started;
		Vector3 from;
		Vector3 to;

		internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, bool punch = false)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.punch = punch;
		}

		internal override void Goto(float position)
		{
			if (!started)
			{
				started = true;
				from = getter();
				to = isRelative ? from + endValue : endValue;
			}
			float progress = duration > 0f ? position / duration : 1f;
			if (punch)
				setter(from + endValue * ((float)Math.Sin(progress * Math.PI * 4) * (1f - progress)));
			else
				setter(from + (to - from) * progress);
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
		float lastStart;

		internal Sequence()
		{
		}

		public Sequence Append(Tween tween)
		{
			return Insert(duration, tween);
		}

		public Sequence Join(Tween tween)
		{
			return Insert(lastStart, tween);
		}

		public Sequence Insert(float atPosition, Tween tween)
		{
			DOTween.active.Remove(tween);
			items.Add(new KeyValuePair<float, Tween>(atPosition, tween));
			lastStart = atPosition;
			duration = Math.Max(duration, atPosition + tween.RunLength);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		internal override void Goto(float position)
		{
			foreach (KeyValuePair<float, Tween> item in items)
				item.Value.Render(Math.Max(0f, Math.Min(position - item.Key, item.Value.RunLength)));
		}
	}

	public static class TweenSettingsExtensions
	{
		/// <summary>The stand-in moves linearly whatever the ease.</summary>
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			return tween;
		}

		/// <summary>The stand-in moves linearly whatever the curve.</summary>
		public static T SetEase<T>(this T tween, AnimationCurve curve) where T : Tween
		{
			return tween;
		}

		public static T SetRelative<T>(this T tween) where T : Tween
		{
			tween.isRelative = true;
			return tween;
		}

		public static T SetLoops<T>(this T tween, int loops) where T : Tween
		{
			return tween.SetLoops(loops, LoopType.Restart);
		}

		public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
		{
			tween.loops = loops;
			tween.loopType = loopType;
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}

		public static T Play<T>(this T tween) where T : Tween
		{
			tween.isPlaying = true;
			return tween;
		}
	}

	public static class ShortcutExtensions
	{
		static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, bool punch = false)
		{
			return DOTween.Track(new Tweener(getter, setter, endValue, duration, punch));
		}

		/// <summary>
		/// DOTween's punch shortcuts also take vibrato and elasticity. Here both punches always
		/// swing through two full sine cycles, shrinking linearly back to the start.
		/// </summary>
		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration)
		{
			return To(() => target.localPosition, v => target.localPosition = v, punch, duration, true);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration)
		{
			return To(() => target.localScale, v => target.localScale = v, punch, duration, true);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To(() => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return To(() => new Vector3(0f, target.localPosition.y, 0f), v => target.localPosition = new Vector3(target.localPosition.x, v.y, target.localPosition.z), new Vector3(0f, endValue, 0f), duration);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			return To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return To(() => new Vector3(target.anchoredPosition.x, 0f, 0f), v => target.anchoredPosition = new Vector2(v.x, target.anchoredPosition.y), new Vector3(endValue, 0f, 0f), duration);
		}

		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
		{
			return To(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return To(() => new Vector3(target.color.a, 0f, 0f), v => target.color = new Color(target.color.r, target.color.g, target.color.b, v.x), new Vector3(endValue, 0f, 0f), duration);
		}
	}
}

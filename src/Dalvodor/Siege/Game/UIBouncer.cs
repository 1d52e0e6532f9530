/*
 * Bounces the transform up by 10 units and back, half a second each way, without end. Reset kills
 * the bounce and puts the transform back where it started.
 */
using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>A looping bounce of its transform.</summary>
	public class UIBouncer : MonoBehaviour
	{
		private const float height = 10f;

		private const float duration = 0.5f;

		private Tween tween;

		private Vector3 startPosition;

		public void Play()
		{
			// The guard stops a second Play from stacking tweens or from saving a mid-bounce
			// position as the start.
			if (tween == null)
			{
				startPosition = transform.localPosition;
				tween = transform.DOLocalMoveY(height, duration).SetRelative().SetLoops(-1, LoopType.Yoyo);
			}
		}

		public void Reset()
		{
			if (tween != null)
			{
				tween.Kill();
				tween = null;
				transform.localPosition = startPosition;
			}
		}
	}
}

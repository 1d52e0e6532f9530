/*
 * Pulses the scale between its value at Play and 1.1 times that value, half a second each way,
 * until Reset restores the saved scale.
 */
using DG.Tweening;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>A looping pulse of its transform's scale.</summary>
	public class UIScaler : MonoBehaviour
	{
		private const float scale = 1.1f;

		private const float duration = 0.5f;

		private Tween tween;

		private Vector3 startScale;

		public void Play()
		{
			// The guard stops a repeated Play from saving an already enlarged scale as the start.
			if (tween == null)
			{
				startScale = transform.localScale;
				tween = transform.DOScale(startScale * scale, duration).SetLoops(-1, LoopType.Yoyo);
			}
		}

		public void Reset()
		{
			if (tween != null)
			{
				tween.Kill();
				tween = null;
				transform.localScale = startScale;
			}
		}
	}
}

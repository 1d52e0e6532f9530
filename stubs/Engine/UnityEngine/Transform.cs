// Stand-in for the engine's Transform and RectTransform (not the engine): parent, children and local
// placement; no layout.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform newParent)
		{
			// Local position and scale stay as they are; Unity's SetParent keeps the world
			// position by default and changes the local values instead.
			Attach(newParent);
			GameObject.Propagate(gameObject);
		}

		internal void Attach(Transform newParent)
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect
		{
			get { return new Rect(0f, 0f, sizeDelta.x, sizeDelta.y); }
		}
	}
}

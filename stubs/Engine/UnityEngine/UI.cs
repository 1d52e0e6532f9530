// Stand-in for the engine's UnityEngine.UI (not the engine): the components' state, no rendering or layout.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		/// <summary>
		/// Unset, this reads null, unlike Unity's Graphic.material, which falls back to the default
		/// material.
		/// </summary>
		public Material material;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
	}

	public class Slider : Selectable
	{
		/// <summary>
		/// A plain field, unlike Unity, which derives it from value, minValue and maxValue.
		/// </summary>
		public float normalizedValue;
	}

	public class InputField : Selectable
	{
		public string text = string.Empty;

		public bool isFocused
		{
			get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject && gameObject.activeInHierarchy; }
		}

		public void ActivateInputField()
		{
			Select();
		}

		public void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		void OnDisable()
		{
			if (isFocused)
				EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
		public RectTransform viewport;

		/// <summary>1 is the top: the content's y is (1 - value) * (content height - viewport height).</summary>
		public float verticalNormalizedPosition
		{
			get
			{
				float range = content.sizeDelta.y - viewport.sizeDelta.y;
				return range > 0f ? 1f - content.anchoredPosition.y / range : 1f;
			}
			set
			{
				float range = Mathf.Max(content.sizeDelta.y - viewport.sizeDelta.y, 0f);
				content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * range);
			}
		}
	}

	public class LayoutElement : Behaviour
	{
		public float preferredHeight;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}
}

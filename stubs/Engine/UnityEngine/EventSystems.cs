// Stand-in for the engine's UnityEngine.EventSystems (not the engine): the current event system, its
// input module and the selected object that gives an InputField its focus.
namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }

		public BaseInputModule currentInputModule
		{
			get { return GetComponent<BaseInputModule>(); }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		void OnEnable()
		{
			current = this;
		}

		void OnDisable()
		{
			if (current == this)
				current = null;
		}
	}

	public abstract class BaseInputModule : Behaviour
	{
	}

	public class StandaloneInputModule : BaseInputModule
	{
		void ClearSelection()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(null);
		}
	}
}

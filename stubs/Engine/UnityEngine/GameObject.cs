// Stand-in for the engine's GameObject (not the engine): a node of the scene graph with components, its
// active state and the life-cycle calls that activation makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool wasActiveInHierarchy;
		internal static readonly List<GameObject> all = new List<GameObject>();

		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			// Every object is given a RectTransform here, so transform is typed RectTransform; in
			// Unity an object gets a plain Transform unless it is a UI element.
			Add(new RectTransform());
			all.Add(this);
		}

		public RectTransform transform
		{
			get { return (RectTransform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf { get; internal set; }

		public bool activeInHierarchy
		{
			get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value)
				return;
			activeSelf = value;
			Propagate(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			Add(component);
			if (wasActiveInHierarchy && component is Behaviour behaviour)
				behaviour.Activate();
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (component is T found)
					return found;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		internal void Add(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if (component is Behaviour behaviour)
				Behaviour.all.Add(behaviour);
		}

		/// <summary>
		/// Calls Awake/OnEnable or OnDisable on every object below go whose active state in the hierarchy changed.
		/// </summary>
		internal static void Propagate(GameObject go)
		{
			bool active = go.activeInHierarchy;
			if (active != go.wasActiveInHierarchy)
			{
				go.wasActiveInHierarchy = active;
				foreach (Component component in go.components.ToArray())
				{
					if (component is Behaviour behaviour && !behaviour.destroyed)
					{
						if (active)
							behaviour.Activate();
						else
							behaviour.Deactivate();
					}
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				Propagate(child.gameObject);
		}

		internal void Kill()
		{
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Kill();
			foreach (Component component in components.ToArray())
				component.Kill();
			destroyed = true;
			all.Remove(this);
		}
	}
}

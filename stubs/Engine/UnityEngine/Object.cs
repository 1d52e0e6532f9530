// Stand-in for the engine's UnityEngine.Object (not the engine): names, Instantiate as a deep copy of a
// GameObject hierarchy, Destroy, and a destroyed object comparing equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		string objectName;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Instantiate(original, null);
		}

		/// <summary>
		/// Copies the original's GameObject with its children and components; fields that point inside the
		/// copied hierarchy (also in arrays and lists) are pointed at the copies.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map);
			}
			copy.transform.Attach(parent);
			GameObject.Propagate(copy);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy.activeSelf = source.activeSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component component in source.components)
			{
				if (component is Transform)
					continue;
				var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
				copy.Add(componentCopy);
				map[component] = componentCopy;
			}
			foreach (Transform child in source.transform.children)
				CopyTree(child.gameObject, map).transform.Attach(copy.transform);
			return copy;
		}

		static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
		{
			for (Type type = source.GetType(); type != typeof(Object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// Like the engine's serializer: public fields, and the engine's own state.
					if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || (!field.IsPublic && type.Assembly != typeof(Object).Assembly))
						continue;
					field.SetValue(copy, MapValue(field.GetValue(source), map));
				}
			}
		}

		static object MapValue(object value, Dictionary<Object, Object> map)
		{
			if (value is Object reference)
				return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
			if (value is Array array)
			{
				var arrayCopy = (Array)array.Clone();
				for (int i = 0; i < array.Length; i++)
					arrayCopy.SetValue(MapValue(array.GetValue(i), map), i);
				return arrayCopy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var listCopy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					listCopy.Add(MapValue(item, map));
				return listCopy;
			}
			// Any other reference, such as an instance of a Serializable class, is shared by the
			// original and the copy; Unity gives the clone its own copy of it.
			return value;
		}

		public static void Destroy(Object obj)
		{
			if (obj == null)
				return;
			// Destruction happens at once here, OnDisable and OnDestroy included, and the object
			// compares equal to null straight after; Unity waits until after the current Update
			// loop.
			if (obj is GameObject gameObject)
			{
				gameObject.Kill();
				gameObject.transform.Attach(null);
			}
			else if (obj is Component component)
			{
				// A Transform is destroyed like any other component here; Unity refuses to destroy
				// a Transform and logs an error.
				component.Kill();
				component.gameObject.components.Remove(component);
			}
			obj.destroyed = true;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}

		public override bool Equals(object other)
		{
			return other is Object obj ? this == obj : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}
	}
}

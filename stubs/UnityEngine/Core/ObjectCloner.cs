// Stand-in for the engine's Instantiate: deep-clones an object tree by reflection and re-points references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> s_plainValueCache = new Dictionary<Type, bool>();

		// Marks a value that is not copied (the clone keeps what its constructor made).
		static readonly object Skip = new object();

		internal static Object Clone(Object original, Transform parent, bool worldSpace, bool placed, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || !original.IsAlive)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceRoot = original as GameObject;
			Component sourceComponent = original as Component;
			if ((object)sourceComponent != null)
			{
				sourceRoot = sourceComponent.gameObject;
			}
			if ((object)sourceRoot == null)
			{
				return CloneAsset(original);
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> sources = new List<GameObject>();
			Collect(sourceRoot, sources);

			// 1. Objects and components, with the root held inactive so nothing wakes up yet.
			foreach (GameObject source in sources)
			{
				GameObject copy = new GameObject(source.name);
				copy.m_activeSelf = false;
				map[source] = copy;
				map[source.transform] = copy.transform;
				foreach (Component component in source.m_components)
				{
					if (component is Transform || !component.IsAlive)
					{
						continue;
					}
					map[component] = copy.CreateComponent(component.GetType());
				}
			}
			GameObject root = (GameObject)map[sourceRoot];
			root.name = sourceRoot.name + "(Clone)";

			// 2. Hierarchy, local placement, object settings.
			foreach (GameObject source in sources)
			{
				GameObject copy = (GameObject)map[source];
				Transform sourceTransform = source.transform;
				if ((object)source != sourceRoot)
				{
					copy.transform.LinkParent((Transform)map[sourceTransform.parent]);
				}
				copy.transform.SetLocalValues(sourceTransform.localPosition, sourceTransform.localRotation, sourceTransform.localScale);
				copy.tag = source.tag;
				copy.layer = source.layer;
				copy.hideFlags = source.hideFlags;
				if ((object)source != sourceRoot)
				{
					copy.m_activeSelf = source.m_activeSelf;
				}
			}

			// 3. Fields of every component.
			foreach (GameObject source in sources)
			{
				foreach (Component component in source.m_components)
				{
					if (component is Transform || !component.IsAlive)
					{
						continue;
					}
					Component copy = (Component)map[component];
					Behaviour behaviour = component as Behaviour;
					if ((object)behaviour != null)
					{
						((Behaviour)copy).m_enabled = behaviour.m_enabled;
					}
					CopyFields(component, copy, component.GetType(), map);
				}
			}

			// 4. Placement, then activation (Awake and OnEnable run here).
			Transform rootTransform = root.transform;
			Transform sourceTransformRoot = sourceRoot.transform;
			if ((object)parent == null || worldSpace)
			{
				rootTransform.SetLocalValues(sourceTransformRoot.position, sourceTransformRoot.rotation, sourceTransformRoot.lossyScale);
				if ((object)parent != null)
				{
					rootTransform.SetParent(parent, true);
				}
			}
			else
			{
				rootTransform.LinkParent(parent);
			}
			if (placed)
			{
				rootTransform.position = position;
				rootTransform.rotation = rotation;
			}
			root.m_activeSelf = sourceRoot.m_activeSelf;
			EngineLoop.RefreshActivation(root);

			return (Object)map[original];
		}

		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.m_children)
			{
				Collect(child.gameObject, list);
			}
		}

		// Materials, meshes, ScriptableObjects...: a copy of the object with its fields deep-copied.
		static Object CloneAsset(Object original)
		{
			Type type = original.GetType();
			Object copy;
			try
			{
				copy = (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
				copy.AssignNewInstanceID();
				ScriptableObject so = copy as ScriptableObject;
				if ((object)so != null)
				{
					EngineLoop.RegisterScriptableObject(so);
				}
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			CopyFields(original, copy, type, map);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// Copies the fields declared from the given type down to (not including) the engine's base classes.
		static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
		{
			// Every instance field that FieldsOf returns is copied, including private and
			// [NonSerialized] ones. Unity's Instantiate copies only serialized fields, so in Unity
			// a private field without [SerializeField] keeps its initializer value in the clone.
			foreach (FieldInfo field in FieldsOf(type))
			{
				object value = CopyValue(field.GetValue(source), map);
				if (value != Skip)
				{
					field.SetValue(target, value);
				}
			}
		}

		static FieldInfo[] FieldsOf(Type type)
		{
			lock (s_fieldCache)
			{
				FieldInfo[] fields;
				if (s_fieldCache.TryGetValue(type, out fields))
				{
					return fields;
				}
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type current = type; current != null && !IsEngineBase(current); current = current.BaseType)
				{
					foreach (FieldInfo field in current.GetFields(InstanceFields))
					{
						if (!typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsLiteral)
						{
							list.Add(field);
						}
					}
				}
				fields = list.ToArray();
				s_fieldCache[type] = fields;
				return fields;
			}
		}

		static bool IsEngineBase(Type type)
		{
			return type == typeof(object) || type == typeof(ValueType) || type == typeof(Object) || type == typeof(Component)
				|| type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject);
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
			{
				return null;
			}
			Type type = value.GetType();
			if (IsPlainValue(type))
			{
				return value;
			}
			Object engineObject = value as Object;
			if ((object)engineObject != null)
			{
				object mapped;
				return map.TryGetValue(engineObject, out mapped) ? mapped : engineObject;
			}
			if (value is Delegate)
			{
				return Skip;
			}
			if (type.IsValueType)
			{
				object boxed = RuntimeHelpers.GetObjectValue(value);
				CopyFields(value, boxed, type, map);
				return boxed;
			}
			object existing;
			if (map.TryGetValue(value, out existing))
			{
				return existing;
			}
			Array array = value as Array;
			if (array != null)
			{
				return CopyArray(array, map);
			}
			if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
			{
				return CopyCollection(value, type, map);
			}
			if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.") || type.Namespace.StartsWith("Microsoft.")))
			{
				return value;
			}
#pragma warning disable SYSLIB0050
			if (!type.IsSerializable)
#pragma warning restore SYSLIB0050
			{
				// The engine copies serialized data only: a game class without [Serializable] is not copied, the
				// clone keeps what its constructor made (no state shared between clones).
				return type.Assembly == typeof(ObjectCloner).Assembly ? value : Skip;
			}
			object copy;
			try
			{
				copy = Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				copy = RuntimeHelpers.GetUninitializedObject(type);
			}
			// Two fields that point to one serializable object share a single copy through the map
			// here. Unity's default serialization does not keep such shared references, so in
			// Unity each field gets its own copy.
			map[value] = copy;
			CopyFields(value, copy, type, map);
			return copy;
		}

		static Array CopyArray(Array array, Dictionary<object, object> map)
		{
			Array copy = (Array)array.Clone();
			map[array] = copy;
			if (array.Rank == 1 && !IsPlainValue(array.GetType().GetElementType()))
			{
				for (int i = 0; i < copy.Length; i++)
				{
					object element = CopyValue(array.GetValue(i), map);
					copy.SetValue(element == Skip ? null : element, i);
				}
			}
			return copy;
		}

		// Lists, dictionaries, sets...: a new collection of copied elements; other generic types are shared.
		static object CopyCollection(object value, Type type, Dictionary<object, object> map)
		{
			// Dictionaries, sets and other generic collections besides List<T> are copied here.
			// Unity's serializer leaves them out, so in Unity the clone keeps what its initializer
			// made.
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (DictionaryEntry entry in dictionary)
				{
					object key = CopyValue(entry.Key, map);
					object item = CopyValue(entry.Value, map);
					copy[key == Skip ? entry.Key : key] = item == Skip ? entry.Value : item;
				}
				return copy;
			}
			IList list = value as IList;
			if (list != null)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object element in list)
				{
					object item = CopyValue(element, map);
					copy.Add(item == Skip ? element : item);
				}
				return copy;
			}
			MethodInfo add = type.GetMethod("Add", BindingFlags.Instance | BindingFlags.Public, null, type.GetGenericArguments(), null);
			if (add != null && type.GetGenericArguments().Length == 1 && value is IEnumerable enumerable && type.GetConstructor(Type.EmptyTypes) != null)
			{
				object copy = Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object element in enumerable)
				{
					object item = CopyValue(element, map);
					add.Invoke(copy, new object[] { item == Skip ? element : item });
				}
				return copy;
			}
			return value;
		}

		// Primitives, enums, strings and structs made only of them are copied as they are.
		static bool IsPlainValue(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type.IsPointer)
			{
				return true;
			}
			if (!type.IsValueType)
			{
				return false;
			}
			lock (s_plainValueCache)
			{
				bool plain;
				if (s_plainValueCache.TryGetValue(type, out plain))
				{
					return plain;
				}
				s_plainValueCache[type] = true;
				plain = true;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (!IsPlainValue(field.FieldType))
					{
						plain = false;
						break;
					}
				}
				s_plainValueCache[type] = plain;
				return plain;
			}
		}
	}
}

// Stand-in for the engine's GameObject: components, activation, tags, layers, finders and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroyOnLoad;
		Transform m_transform;
		string m_tag = "Untagged";
		int m_layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_transform = (Transform)CreateComponent(typeof(Transform));
			EngineLoop.RegisterGameObject(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			if (components != null)
			{
				foreach (Type type in components)
				{
					AddComponent(type);
				}
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		// ---- activation ----

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf)
				{
					return false;
				}
				Transform parent = m_transform.parent;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value)
			{
				return;
			}
			m_activeSelf = value;
			EngineLoop.RefreshActivation(this);
		}

		// ---- tag and layer ----

		public string tag
		{
			get { return m_tag; }
			// Any string is accepted here and null or empty becomes "Untagged"; Unity throws for a
			// tag that is not defined in its tag list.
			set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			// Only the strings are compared here; Unity reports an error when the tag is not
			// defined.
			return m_tag == tag;
		}

		public int layer
		{
			get { return m_layer; }
			// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error
			// otherwise.
			set { m_layer = value; }
		}

		// ---- components ----

		// Makes a component attached to this object (no messages yet).
		internal Component CreateComponent(Type type)
		{
			Component component = Component.Construct(type, this);
			m_components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null)
			{
				EngineLoop.RegisterBehaviour(behaviour);
			}
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (m_destroyed || componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + componentType + " to " + name);
				return null;
			}
			if (componentType == typeof(Transform))
			{
				return m_transform;
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (required != null && !required.IsAbstract && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component component = CreateComponent(componentType);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null)
			{
				EngineLoop.RefreshBehaviour(behaviour);
			}
			return component;
		}

		internal static bool Matches(Component component, Type type)
		{
			return component.IsAlive && type.IsInstanceOfType(component);
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_components)
			{
				if (component.IsAlive && component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (Matches(component, type))
				{
					return component;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component component in m_components)
			{
				if (component.IsAlive && (component.GetType().Name == type || component.GetType().FullName == type))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component component in m_components)
			{
				if (component.IsAlive && component is T)
				{
					result.Add((T)(object)component);
				}
			}
			return result.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component component in m_components)
			{
				if (Matches(component, type))
				{
					result.Add(component);
				}
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			// The object itself is always searched; its children when they are active or inactive ones are asked for.
			Component own = GetComponent(type);
			if (own != null)
			{
				return own;
			}
			foreach (Transform child in m_transform.m_children)
			{
				if (!includeInactive && !child.gameObject.activeInHierarchy)
				{
					continue;
				}
				Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			foreach (Component component in GetComponentsInChildren(typeof(T), includeInactive))
			{
				result.Add((T)(object)component);
			}
			return result.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			CollectInChildren(type, includeInactive, result);
			return result.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> result)
		{
			result.AddRange(GetComponents(type));
			foreach (Transform child in m_transform.m_children)
			{
				if (includeInactive || child.gameObject.activeInHierarchy)
				{
					child.gameObject.CollectInChildren(type, includeInactive, result);
				}
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform current = m_transform; (object)current != null; current = current.parent)
			{
				if (current.gameObject.activeInHierarchy)
				{
					Component found = current.gameObject.GetComponent(type);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			for (Transform current = m_transform; (object)current != null; current = current.parent)
			{
				if (includeInactive || current.gameObject.activeInHierarchy)
				{
					result.AddRange(current.gameObject.GetComponents<T>());
				}
			}
			return result.ToArray();
		}

		// ---- finders ----

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in EngineLoop.LiveGameObjects())
			{
				if (go.activeInHierarchy && go.MatchesPath(path, fromRoot))
				{
					return go;
				}
			}
			return null;
		}

		bool MatchesPath(string[] path, bool fromRoot)
		{
			Transform current = m_transform;
			for (int i = path.Length - 1; i >= 0; i--)
			{
				if ((object)current == null || current.gameObject.name != path[i])
				{
					return false;
				}
				current = current.parent;
			}
			return !fromRoot || (object)current == null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array here, unlike Unity, which throws.
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in EngineLoop.LiveGameObjects())
			{
				if (go.activeInHierarchy && go.m_tag == tag)
				{
					result.Add(go);
				}
			}
			return result.ToArray();
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = EngineLoop.SendMessageTo(this, methodName, value);
			ReportReceiver(received, methodName, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform current = m_transform; (object)current != null && current.IsAlive; current = current.parent)
			{
				received |= EngineLoop.SendMessageTo(current.gameObject, methodName, value);
			}
			ReportReceiver(received, methodName, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			ReportReceiver(received, methodName, options);
		}

		bool Broadcast(string methodName, object parameter)
		{
			if (!IsAlive)
			{
				return false;
			}
			bool received = EngineLoop.SendMessageTo(this, methodName, parameter);
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				received |= child.gameObject.Broadcast(methodName, parameter);
			}
			return received;
		}

		void ReportReceiver(bool received, string methodName, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// ---- primitives ----

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			// Components whose types are not in this assembly are skipped, and this method sets no
			// mesh or material, while Unity's primitives come with their mesh and default
			// material.
			GameObject go = new GameObject(type.ToString());
			go.AddComponentByName("UnityEngine.MeshFilter");
			go.AddComponentByName("UnityEngine.MeshRenderer");
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponentByName("UnityEngine.SphereCollider");
					break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder:
					go.AddComponentByName("UnityEngine.CapsuleCollider");
					break;
				case PrimitiveType.Cube:
					go.AddComponentByName("UnityEngine.BoxCollider");
					break;
				default:
					go.AddComponentByName("UnityEngine.MeshCollider");
					break;
			}
			return go;
		}

		void AddComponentByName(string typeName)
		{
			Type type = typeof(GameObject).Assembly.GetType(typeName);
			if (type != null)
			{
				AddComponent(type);
			}
		}
	}
}

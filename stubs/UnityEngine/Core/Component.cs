// Stand-in for the engine's Component: attached to a GameObject; forwards lookups and messages to it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		[ThreadStatic] static GameObject s_constructingFor;
		[ThreadStatic] static Type s_constructingType;

		internal GameObject m_gameObject;

		/// <summary>
		/// The base constructor runs before a derived constructor's body, so taking the owner here
		/// lets gameObject answer inside that body, which Unity forbids. The exact type check, and
		/// the clearing of the slots, mean a component of another type made with new meanwhile
		/// stays unattached.
		/// </summary>
		public Component()
		{
			if (s_constructingType == GetType())
			{
				m_gameObject = s_constructingFor;
				s_constructingFor = null;
				s_constructingType = null;
			}
		}

		// Creates a component already attached to the given object (its constructor can see gameObject).
		internal static Component Construct(Type type, GameObject owner)
		{
			GameObject previousOwner = s_constructingFor;
			Type previousType = s_constructingType;
			s_constructingFor = owner;
			s_constructingType = type;
			try
			{
				Component component = (Component)Activator.CreateInstance(type, true);
				component.m_gameObject = owner;
				return component;
			}
			finally
			{
				s_constructingFor = previousOwner;
				s_constructingType = previousType;
			}
		}

		internal override bool IsAlive
		{
			get { return !m_destroyed && (object)m_gameObject != null; }
		}

		internal override string GetObjectName()
		{
			return (object)m_gameObject != null ? m_gameObject.name : base.GetObjectName();
		}

		internal override void SetObjectName(string value)
		{
			if ((object)m_gameObject != null)
			{
				m_gameObject.name = value;
			}
			else
			{
				base.SetObjectName(value);
			}
		}

		/// <summary>
		/// These forwarders check only m_gameObject, not m_destroyed, so a destroyed component
		/// still answers; Unity throws MissingReferenceException there. With no owner they give
		/// null, "Untagged", default values or empty arrays, or do nothing.
		/// </summary>
		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return (object)m_gameObject != null ? m_gameObject.transform : null; }
		}

		public string tag
		{
			get { return (object)m_gameObject != null ? m_gameObject.tag : "Untagged"; }
			set
			{
				if ((object)m_gameObject != null)
				{
					m_gameObject.tag = value;
				}
			}
		}

		public bool CompareTag(string tag)
		{
			return (object)m_gameObject != null && m_gameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponent<T>() : default(T);
		}

		public Component GetComponent(Type type)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponent(type) : null;
		}

		public Component GetComponent(string type)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponent(type) : null;
		}

		public T[] GetComponents<T>()
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponents<T>() : new T[0];
		}

		public Component[] GetComponents(Type type)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponents(type) : new Component[0];
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentInChildren<T>(includeInactive) : default(T);
		}

		public Component GetComponentInChildren(Type t)
		{
			return GetComponentInChildren(t, false);
		}

		public Component GetComponentInChildren(Type t, bool includeInactive)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentInChildren(t, includeInactive) : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
		}

		public Component[] GetComponentsInChildren(Type t)
		{
			return GetComponentsInChildren(t, false);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentsInChildren(t, includeInactive) : new Component[0];
		}

		public T GetComponentInParent<T>()
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentInParent<T>() : default(T);
		}

		public Component GetComponentInParent(Type t)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentInParent(t) : null;
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return (object)m_gameObject != null ? m_gameObject.GetComponentsInParent<T>(includeInactive) : new T[0];
		}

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
			if ((object)m_gameObject != null)
			{
				m_gameObject.SendMessage(methodName, value, options);
			}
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
			if ((object)m_gameObject != null)
			{
				m_gameObject.SendMessageUpwards(methodName, value, options);
			}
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
			if ((object)m_gameObject != null)
			{
				m_gameObject.BroadcastMessage(methodName, parameter, options);
			}
		}
	}
}

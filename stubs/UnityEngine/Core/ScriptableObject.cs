// Stand-in for the engine's ScriptableObject: a data object; CreateInstance runs its Awake and OnEnable.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			EngineLoop.RegisterScriptableObject(this);
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Debug.LogError("ScriptableObject.CreateInstance: cannot create " + type);
				return null;
			}
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.CallMessage(instance, "Awake");
			EngineLoop.CallMessage(instance, "OnEnable");
			return instance;
		}
	}
}

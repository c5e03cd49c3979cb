using System.Linq;
using UnityEngine;

/// <summary>
/// Base class to create a singleton Scriptable Object.
/// </summary>
/// <typeparam name="T">Base Type of the object</typeparam>
/// <seealso cref="UnityEngine.ScriptableObject" />
public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
	/// <summary>
	/// The private instance
	/// </summary>
	private static T _instance;
	/// <summary>
	/// The singleton instance
	/// </summary>
	public static T Instance
	{
		get
		{
			if(!_instance || !g_Globals.IsPlaying)
			{
				_instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
				if (_instance == null) {
					_instance = Resources.LoadAll<T> (string.Empty).FirstOrDefault ();
				}
			}
			return _instance;
		}
	}
	
	protected SingletonScriptableObject()
	{
	}
}

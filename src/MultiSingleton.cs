/*
 * Keeps the first GameObject of each name alive across scene loads, and destroys any later copy
 * with that name at once. After such a copy is destroyed, each child of the first kept object gets
 * NewSceneLoaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiSingleton : MonoBehaviour
{
	public static MultiSingleton instance  = null;
	static List<string> singletons = new List<string>();
	
	void Awake() 
	{
		string goName = gameObject.name;
		if (!singletons.Contains(goName))
		{
			if(instance == null)
			{
				instance = this;
			}
			
			singletons.Add(goName);
			DontDestroyOnLoad(gameObject);
		}
		else 
		{
			DestroyImmediate(gameObject);
			foreach(Transform child in instance.transform) 
			{
				child.SendMessage("NewSceneLoaded", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}

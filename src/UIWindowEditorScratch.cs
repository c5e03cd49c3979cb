/*
 * A scene singleton, found lazily with FindObjectOfType, that holds a scratch UIWindow component
 * and six named string slots exposed as static properties. The scratch getter adds the component
 * on first use and forces it disabled on every access, so its Update does not run. Awake destroys
 * any scratch already held, and OnApplicationQuit clears the cached references.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIWindowEditorScratch : MonoBehaviour
{
	protected UIWindow			_scratch;
	protected string			_bases = string.Empty;
	protected string			_onScreenVals = string.Empty;
	protected string			_fadeInVals = string.Empty;
	protected string			_fadeInCurves = string.Empty;
	protected string			_fadeOutVals = string.Empty;
	protected string			_fadeOutCurves = string.Empty;
	
	static private UIWindowEditorScratch s_instance = null;
	
	static public UIWindowEditorScratch instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = GameObject.FindObjectOfType(typeof(UIWindowEditorScratch)) as UIWindowEditorScratch;
			}
			
			return s_instance;
		}
	}
	
	static public UIWindow scratch
	{
		get
		{
			if (instance != null)
			{
				if (instance._scratch == null)
				{
					// The component is added to the singleton's own GameObject and disabled right
					// away.
					instance._scratch = instance.gameObject.AddComponent<UIWindow>();
					instance._scratch.enabled = false;
				}
				
				if (instance._scratch == null)
				{
					return null;
				}
				
				// Disabled again on every access, in case something re-enabled it since.
				instance._scratch.enabled = false;
				
				return instance._scratch;
			}
			
			return null;
		}
	}
	
	/// <summary>
	/// These name properties need an instance in the scene, whereas scratch returns null when there
	/// is none.
	/// </summary>
	static public string nameBases
	{
		get { return instance._bases; }
		set { instance._bases = value; }
	}

	static public string nameOnScreenVals
	{
		get { return instance._onScreenVals; }
		set { instance._onScreenVals = value; }
	}

	static public string nameFadeInVals
	{
		get { return instance._fadeInVals; }
		set { instance._fadeInVals = value; }
	}

	static public string nameFadeInCurves
	{
		get { return instance._fadeInCurves; }
		set { instance._fadeInCurves = value; }
	}

	static public string nameFadeOutVals
	{
		get { return instance._fadeOutVals; }
		set { instance._fadeOutVals = value; }
	}

	static public string nameFadeOutCurves
	{
		get { return instance._fadeOutCurves; }
		set { instance._fadeOutCurves = value; }
	}

	void OnApplicationQuit()
	{
		// Clearing the cached instance makes the next lookup search the scene again.
		s_instance = null;
		_scratch = null;
	}

    void Awake()
	{
		// destroy scratch pin
		if (instance._scratch != null)
		{
			instance._scratch.enabled = false;
			Destroy(instance._scratch);
		}
    }
}

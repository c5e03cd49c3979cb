/*
 * Keeps one object alive across scene loads: the first instance persists, and any later copy
 * destroys its whole GameObject at once in Awake.
 */
using UnityEngine;

public class ManagerSaveGame : MonoBehaviour
{
	//-----------------------------------------------------------------------------
	// Private Fields
	//-----------------------------------------------------------------------------
	
	private static ManagerSaveGame m_instance = null;
	private static bool m_firstLoad = true;

	//-----------------------------------------------------------------------------
	// MonoBehaviour Methods
	//-----------------------------------------------------------------------------

	private void Awake()
	{
		if(m_instance)
		{
			DestroyImmediate(this.gameObject);
			return;
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			m_instance = this;
		}

		// m_firstLoad is static, so the first surviving instance clears it once per run.
		if(m_firstLoad == true)
		{
			m_firstLoad = false;
		}
	}
}

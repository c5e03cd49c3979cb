/// <summary>
/// Declares cheat-code settings and state: a code list, a key string, a release-build switch, two
/// timeouts and an on-screen keyboard.
/// </summary>
public class CheatCodes : UnityEngine.MonoBehaviour
{
	public string[] m_cheatCodes;

	public string m_keys;

	public bool m_enableCheatsInRelease;

	private float m_keysTimeout;

	private UnityEngine.TouchScreenKeyboard m_deviceKeyboard;

	private bool m_isKeyboardOpen;

	private float m_touchTimeout;
}

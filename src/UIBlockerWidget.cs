/*
 * Relays ButtonClick to onButtonClick subscribers while m_disableButton stays false.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBlockerWidget : MonoBehaviour
{
	[HideInInspector]
	public bool m_disableButton;
	public event CallbackButtonClick onButtonClick;
	public delegate void CallbackButtonClick();

	public void ButtonClick()
	{
		// The null check skips raising when nobody subscribed.
		if( m_disableButton == false && onButtonClick != null )
			onButtonClick();
	}
}

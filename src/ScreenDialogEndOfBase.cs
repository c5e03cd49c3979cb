/*
 * Provides shared fields and empty Collect and Close handlers, which the end-of-period dialogs
 * override.
 */
using UnityEngine;

public class ScreenDialogEndOfBase : ScreenBase
{
	#region Inspector properties
	
	[Header ("Elements")]
	public UILabel m_title;
	public UILabel m_desc;
	public CoatTrophyElement m_coat;
	#endregion

	public virtual void OnPressCollect()
	{

	}

	public virtual void OnPressClose()
	{
	}
}

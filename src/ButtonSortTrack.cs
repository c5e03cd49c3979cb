/*
 * Button that stores a ManagerNetwork.TracksOrder value in m_sort; clicking runs only the base
 * sound handling.
 */
using UnityEngine;

public class ButtonSortTrack : ButtonBase
{
	public ManagerNetwork.TracksOrder m_sort;

	protected override void OnClick()
	{
		base.OnClick();
	}
}

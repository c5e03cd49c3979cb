/*
 * Grid cell showing a track object's icon and its one-based position in the list.
 */
using UnityEngine;

public class TrackObjectListElement : GridElementBase
{
	public UILabel			label;
	public UITexture		preview;
	
	public UIEventTrigger	m_eventTrigger;

	internal 	ObjectBase entity;

	internal void SetEntity(ObjectBase entity, int index, int total)
	{
		this.entity 	= entity;
		preview.mainTexture 		= entity.icon;
		// Index 0 of 5 displays as 1/5.
		label.text 					= string.Format("{0}/{1}", (index + 1).ToString(), total.ToString());
	}
	public void OnObjectClicked()
	{
	}
}

/*
 * Grid cell showing a track part icon, mirrored horizontally when the part's InverseId is zero or
 * negative.
 */
using UnityEngine;

public class RoadPartElement : GridElementBase
{
	[Header("Elements")]
	public UITexture 	m_icon;

	internal void SetupRoadPartElement(TrackPartInfoEntity trackPart) {
		if(trackPart.InverseId <= 0) {
			m_icon.flip 	= (trackPart.InverseId <= 0)	? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
		} else {
			m_icon.flip 	= UIBasicSprite.Flip.Nothing;
		}
        m_icon.mainTexture	= trackPart.icon;
	}

	public void OnButtonRoadPressed()
	{
	}
}

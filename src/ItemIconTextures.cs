/*
 * Picks one cell of a square icon atlas for a UITexture. The cell index is the kart number times 6
 * plus the part number, checked against divisions squared and then turned into a UV rectangle.
 */
using UnityEngine;

public class ItemIconTextures : MonoBehaviour
{
	[SerializeField] private int _partNum;
	private int _oldPartNum;
	public UITexture m_texture;	
	[SerializeField] private int _divisions = 11;
	private int _oldDivisions = 11;
	
	public int divisions
	{
		get { return _divisions; }
		set { _divisions = value; SetDivisions(); }
	}
	public int maxParts
	{
		get { return _divisions*_divisions; }
	}
	
	void SetDivisions() 
	{
		if (_divisions != _oldDivisions) 
		{
			if (_partNum > maxParts - 1) _partNum = maxParts - 2;
		}
	}
	void SetPartNum() 
	{
		if ((_partNum != _oldPartNum) || (_partNum > maxParts - 1)) 
		{
			// An out-of-range index logs an error and the last accepted index is restored.
			if (_partNum > maxParts - 1) 
			{
				Debug.LogError("Item Icon.'': part index out of range.");
				_partNum = _oldPartNum;
			}
			else
			{
				_oldPartNum = _partNum;
			}
		}
	}
	
	void SetTextureRects()
	{
		float oneDivision = 1.0F / _divisions;
		if ( m_texture)
		{
			// Columns run left to right and rows top down. With 11 divisions, kart 2 and part 3
			// give index 15, column 4 and row 1, so the rect starts at u 4/11 and v 9/11.
			m_texture.uvRect = new Rect((_partNum % _divisions) * oneDivision, (_divisions - Mathf.Floor(_partNum * oneDivision) - 1 ) * oneDivision, oneDivision, oneDivision);
		}
	}

	public void SetTextureIcon(KartName kartName, KartPartType partType)
	{
		int kartNum = (int)kartName;
		int partNum = (int)partType;        
		_partNum = (kartNum * 6) + partNum;
		SetDivisions();
		SetPartNum();
		SetTextureRects();
	}
}

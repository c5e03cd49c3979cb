// Stand-in for NGUI's UISprite: keeps its atlas and sprite name; its material is the atlas's unless set.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public override Material material
	{
		get
		{
			if (mMat != null) return mMat;
			return mAtlas != null ? mAtlas.spriteMaterial : null;
		}
		set { mMat = value; }
	}
}

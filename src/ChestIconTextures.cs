/*
 * Icon holder whose SetTextureChest only resets the chest sprite's tint to white.
 */
using UnityEngine;

public class ChestIconTextures : MonoBehaviour 
{
	public UISprite m_chestSprite;
	
	public void SetTextureChest(Chest chest)
	{
		m_chestSprite.color = Color.white;
    }
}

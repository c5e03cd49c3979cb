/*
 * Page indicator dot that shows its fill sprite only while its page is selected.
 */
using UnityEngine;

public class PageDotElement : MonoBehaviour
{
	[Header("Elements")]
	public UISprite m_dock;
	public UISprite m_fill;
	
	public void SetSelected(bool vis)
	{
		NGUITools.SetActive(m_fill.gameObject, vis);
	}
}

/*
 * One tab in a tab strip. It picks a side or center flap sprite and mirrors it for the left end.
 * It reports its filter id through the callback when pressed and shows a notification count on its
 * button.
 */
using UnityEngine;


public class TabFilterElement : GridElementBase {
	public UILabel m_tabNameLabel;
	internal int m_filterId;
	internal OnPressTabFilter m_onPressTab;
	public UISprite m_background;

	/// <summary>
	/// Index 0 is the background depth when unselected, and index 1 is the depth when selected.
	/// </summary>
	public int[] m_selectRenderOrder = new int[2]{1,3};
	public Color[] m_selectColor = new Color[2]{new Color(1f,1f,1f,1f), new Color(1f,1f,1f,0.625f)};

	internal string m_spriteNameSide = "Tabs_Flap_Side";
	internal string m_spriteNameCenter = "Tabs_Flap_Center";


	public void SetupTabFilterElement(TabFilterSide side, string name, int filterId, OnPressTabFilter callback){
		m_background.spriteName = side == TabFilterSide.Center ? m_spriteNameCenter : m_spriteNameSide;
		m_background.flip = (side == TabFilterSide.Left) ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;

		m_tabNameLabel.text = name;
		m_filterId = filterId;
		m_onPressTab = callback;
		SetTabCount(0);
	}

	/// <summary>
	/// A selected tab has its button disabled and its background drawn at the higher depth.
	/// </summary>
	public override void SetSelectedItem(bool sel){
		m_button.isEnabled = !sel;
		m_background.depth =  sel? m_selectRenderOrder[1] : m_selectRenderOrder[0];
	}

	/// <summary>
	/// Does nothing if the button or its ButtonNotification component is absent.
	/// </summary>
	public void SetTabCount(int count){
		if(m_button != null){
			ButtonNotification notification = m_button.GetComponent<ButtonNotification>();
			if(notification != null){
				notification.Count = count;
			}
		}
	}

	public void OnPressTab(){
		if(m_onPressTab != null){
			m_onPressTab(m_filterId);
		}
	}
}

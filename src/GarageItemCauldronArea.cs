/*
 * Holds the forge button and the list of cauldron grid elements; SetupItemDropArea fills the item
 * grid through FillItemsGrid, and OnPressButtonForge is the public entry for the forge press.
 */
using UnityEngine;
using System.Collections.Generic;

public class GarageItemCauldronArea : MonoBehaviour
{
    public UIButton m_forgeButton;
    public List<ItemCauldronGridElement> m_itemsCauldron; 
    int m_totalItemsCauldron = -1;
    
    public void SetupItemDropArea()
    {
        FillItemsGrid(); 
    }

    void Update()
    {
    }

    void FillItemsGrid()
    {
    }

    public void OnPressButtonForge()
    {
    }
}

/*
 * Shows a row of page indicator dots. Setting Count destroys and rebuilds the dots from a prefab
 * under the grid. Setting DotSelected shows only the fill of the dot at that index.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPageDots : MonoBehaviour
{
	[Header("Elements")]
    public UIGrid m_dotsGrid;
    
    private int _selIndex;
    private int _count;

    private List<PageDotElement> m_dots = new List<PageDotElement>();

    public int DotSelected
    {
        get
        {
            return _selIndex;
        }
        set
        {
            _selIndex = value;
            UpdateSelected();
        }
    }

    public int Count
    {
        get
        {
            return _count;
        }
        set
        {
            _count = value;
            // A rebuild does not reapply the selection, so set DotSelected after Count.
            SetupDotsGrid();
        }
    }

    private void SetupDotsGrid()
    {
        foreach (Transform child in m_dotsGrid.transform)
        {
            Destroy(child.gameObject);
        }
        m_dots.Clear();

        for (int i = 0; i < _count; i++)
        {
            // Add child
            var dot = NGUITools.AddChild(m_dotsGrid.gameObject, PrefabManager.PrefabEntity.pageDotElement.gameObject).transform;
            // Dots are named from 1, so the first is "1_dot".
            dot.name = (i + 1) + "_dot";
            
            m_dots.Add(dot.GetComponent<PageDotElement>());
        }

        m_dotsGrid.Reposition();
        m_dotsGrid.repositionNow = true;
    }

    private void UpdateSelected()
    {
        for (int i = 0; i < m_dots.Count; i++)
        {
            // An index outside 0 to Count-1 leaves every fill hidden.
            NGUITools.SetActive(m_dots[i].m_fill.gameObject, i == _selIndex);
        }
    }
}

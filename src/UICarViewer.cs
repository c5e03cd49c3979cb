/*
 * Shows the player's cars in a scrollable strip and, for the centered car, its name, parts, color
 * and stats. Init must run first to record the scroll's starting pose, which SetupCarViewer
 * restores before building one element per garage car. Update delays the centering by a few
 * frames. Each element reports back through OnCenterCar, which refreshes the label, the item grid
 * and the stats. The next and previous buttons move the index within range and recenter the strip.
 */
using UnityEngine;

public class UICarViewer : MonoBehaviour
{
    public CarTableStats m_carStats;
    public UIScrollView m_carsScroll;
    public UIGrid m_carsGrid;
    public UIGrid m_itemsGrid;
    public UILabel m_carNameLabel;

    /// <summary>
    /// Starting position and clip offset of the scroll, recorded by Init and reapplied on each
    /// setup.
    /// </summary>
    Vector3 m_scrollStartPos;
    Vector2 m_scrollStartOffset;
    int m_carIndex;
    int m_carsTotal;
    /// <summary>
    /// Number of frames left before the deferred centering; -1 means none is pending.
    /// </summary>
    int m_ignoreFrameToCenter = -1;

    internal void Init()
    {
        m_scrollStartPos = m_carsScroll.transform.localPosition;
        m_scrollStartOffset = m_carsScroll.GetComponent<UIPanel>().clipOffset;
    }

    internal void SetupCarViewer()
    {
        foreach (Transform child in m_carsGrid.transform)
        {
            // Destroy takes effect at the end of the frame, so the old children still exist until
            // then.
            Destroy(child.gameObject);
        }

        m_carIndex = PlayerProfile.gameData.garage.GetSelCarIndex();
        m_carsTotal = PlayerProfile.gameData.garage.cars.Count;
        // The bars are saved from the currently selected car before the strip is rebuilt.
        m_carStats.SaveBars(PlayerProfile.gameData.garage.cars[m_carIndex]);

        if (m_carsScroll != null)
        {
            m_carsScroll.transform.localPosition = m_scrollStartPos;
            m_carsScroll.GetComponent<UIPanel>().clipOffset = m_scrollStartOffset;
            SpringPanel panel = m_carsScroll.GetComponent<SpringPanel>();
            if (panel != null)
            {
                // The spring's target is reset as well, so it does not pull the scroll back to its
                // old position.
                panel.target = new Vector2(m_scrollStartPos.x, m_scrollStartPos.y);
            }
        }

        for (int i = 0; i < PlayerProfile.gameData.garage.cars.Count; i++)
        {
            KartStatsPlayer item = PlayerProfile.gameData.garage.cars[i];

            KartBuild build = new KartBuild(item);

            Transform go = NGUITools.AddChild(m_carsGrid.gameObject, PrefabManager.PrefabEntity.carUI3DElement).transform;
            // The two-digit name carries the garage index, for example 03_car.
            go.name = i.ToString("D2") + "_car";
            go.GetComponent<CarUI3DElement>().SetupCarUI3DElement(i, build, new CallbackOnCenterCar(OnCenterCar));
        }

        m_carsGrid.Reposition();
        m_carsGrid.repositionNow = true;

        // Update decrements this each frame and centers once it drops below 0, which happens on
        // the sixth Update after setup.
        m_ignoreFrameToCenter = 5;
    }

    void Update()
    {
        if (m_ignoreFrameToCenter >= 0)
        {
            m_ignoreFrameToCenter--;
            if (m_ignoreFrameToCenter < 0)
            {
                m_carsGrid.GetComponent<UICenterOnChild>().CenterOn(m_carsGrid.GetChild(m_carIndex));
            }
        }
    }

    void OnCenterCar(int carIndex)
    {
        m_carIndex = carIndex;

        KartStatsPlayer kart = PlayerProfile.gameData.garage.cars[carIndex];

        // totalCars counts the cars that share this cockpit's car value, including the kart
        // itself, and carNumber is 1 plus the matches found before the kart. With three such cars
        // and the kart second, the label ends in 2/3; a car with no matches gets no suffix.
        int totalCars = 1;
        int carNumber = 1;
        for (int i = 0; i < PlayerProfile.gameData.garage.cars.Count; i++)
        {
            if (PlayerProfile.gameData.garage.cars[i].id == kart.id)
            {
                carNumber = totalCars;
            }
            else if (PlayerProfile.gameData.garage.cars[i].GetCockpit().car == kart.GetCockpit().car)
            {
                totalCars++;
            }
        }

        // UpdateLabels
        m_carNameLabel.text = Localization.Get("Car_Name_" + kart.GetCarName()) + (totalCars > 1 ? (" " + carNumber + "/" + totalCars) : string.Empty);

        // Children 0 to 5 show the rear, spoiler, cockpit, front, front wheel and rear wheel in
        // that order; any further child shows the color.
        for (int i = 0; i < m_itemsGrid.transform.childCount; i++)
        {
            if (i == 0)
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupPartGridElement(kart.GetRear());
            }
            else if (i == 1)
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupPartGridElement(kart.GetSpoiler());
            }
            else if (i == 2)
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupPartGridElement(kart.GetCockpit());
            }
            else if (i == 3)
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupPartGridElement(kart.GetFront());
            }
            else if (i == 4)
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupPartGridElement(kart.GetFrontWheel());
            }
            else if (i == 5)
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupPartGridElement(kart.GetRearWheel());
            }
            else
            {
                m_itemsGrid.GetChild(i).GetComponent<ItemGridElement>().SetupColorGridElement(kart.GetColor());
            }
        }

        m_carStats.UpdateBars(kart);
    }

    public void OnPressNextCar()
    {
        // The index stops at the last car, but the strip still recenters on it.
        if (m_carIndex < m_carsTotal - 1)
        {
            m_carIndex++;
        }
        m_carsGrid.GetComponent<UICenterOnChild>().CenterOn(m_carsGrid.GetChild(m_carIndex));
        ManagerSounds.Play("Button select");
    }

    public void OnPressPreviousCar()
    {
        if (m_carIndex > 0)
        {
            m_carIndex--;
        }
        m_carsGrid.GetComponent<UICenterOnChild>().CenterOn(m_carsGrid.GetChild(m_carIndex));
        ManagerSounds.Play("Button select");
    }
}

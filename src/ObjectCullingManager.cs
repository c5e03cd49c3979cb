/*
 * Singleton that enables and disables registered track objects by kart proximity, spreading the
 * work over physics steps with a sliding window. Each FixedUpdate visits up to m_slidingWindowSize
 * objects, walking the list backwards and wrapping around, and acts by game mode state. While
 * Starting it disables objects; while Playing it toggles them by distance to the player kart, or
 * to every kart in story race; while Building it re-enables them; when Over it disables or
 * deactivates them. ObjectManager clears and fills the list through Clear and AddTrackObject, and
 * destroyed entries are dropped when visited.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectCullingManager : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Its square, 707.56, is the straight-line cutoff used in IsObjectNearKart.
    /// </summary>
    const float DEACTIVATE_DISTANCE = 26.6f;
    /// <summary>
    /// Each visit starts every object's closestKartDistance at this value, so an object counts as
    /// near only when a kart is less than 6 units from it along the track.
    /// </summary>
    const float DEACTIVATE_TRACK_DISTANCE = 6f;
    #endregion

    #region Singleton
    public static ObjectCullingManager instance;
    #endregion

    #region Variables
    private List<ObjectBase> m_trackObjects;
    private GameModeState m_lastModeStatus;
    /// <summary>
    /// Number of objects processed per fixed step; with 200 objects and a window of 20, each object
    /// is revisited every 10 steps.
    /// </summary>
    public int m_slidingWindowSize;
    private int m_slidingWindowIndex;
    #endregion

    #region MonoBehaviour methods
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            m_trackObjects = new List<ObjectBase>();
            // Keeps the manager across scene loads; a duplicate destroys only its own component,
            // not its GameObject.
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }

    void Start()
    {
        m_lastModeStatus = GameModeBase.GameModeStatus;
        m_slidingWindowIndex = 0;
    }

    void FixedUpdate()
    {
        if (m_trackObjects.Count <= 0)
        {
            return;
        }

        for (var i = 0; i < Mathf.Min(m_slidingWindowSize, m_trackObjects.Count); i++)
        {
            // The index steps backwards before use, so starting from 0 the first visit goes to the
            // last element. The upper check catches an index left past the end after the list
            // shrank.
            m_slidingWindowIndex--;
            if (m_slidingWindowIndex < 0)
            {
                m_slidingWindowIndex = m_trackObjects.Count - 1;
            }
            else if (m_slidingWindowIndex >= m_trackObjects.Count)
            {
                m_slidingWindowIndex = 0;
            }

            int index = m_slidingWindowIndex;


            ObjectBase trackObject = m_trackObjects[index];
            if (trackObject == null)
            {
                // Entries whose object has been destroyed are removed from the list and skipped.
                m_trackObjects.Remove(trackObject);
                continue;
            }
            // Reset before each test so the distance checks below start from the fixed threshold
            // and then keep the nearest kart's distance.
            trackObject.closestKartDistance = DEACTIVATE_TRACK_DISTANCE;

            if (GameModeBase.GameModeStatus == GameModeState.Starting)
            {
                //Disable all objects on a transition
                trackObject.DisableObject();
            }

            //manage objects when playing
            else if (GameModeBase.GameModeStatus == GameModeState.Playing)
            {
                bool cantActive = false;

                //in story race check the object against every kart playing
                if (GameModeBase.GameModeSelected == GameModesEnum.StoryRace)
                {
                    ManageObjectInStoryMode(trackObject);
                }
                else
                {
                    ToggleObjectVisibility(trackObject, IsObjectNearKart(trackObject, KartBehaviour.instance, out cantActive));
                }
            }
            else if (GameModeBase.GameModeStatus == GameModeState.Building && !trackObject.IsEnabled())
            {
                trackObject.gameObject.SetActive(true);
                trackObject.EnableObject();
            }
            else if (GameModeBase.GameModeStatus == GameModeState.Over)
            {
                // When the game is over, enabled objects are disabled first; on a later visit,
                // disabled objects with simple culling also have their GameObject deactivated.
                if (trackObject.IsEnabled())
                    trackObject.DisableObject();
                else if (!trackObject.IsEnabled() && trackObject.cullingType == ObjectCullingType.Simple)
                    trackObject.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The object is shown if any kart is near it. If a check reports that it cannot be activated,
    /// the search stops and the object is hidden.
    /// </summary>
    void ManageObjectInStoryMode(ObjectBase obj)
    {
        KartBehaviour[] karts = GameModeBase.Instance.KartsPlaying;
        bool closestToAnyKart = false, cantActOnAnyKart = false;
        foreach (KartBehaviour kart in karts)
        {
            closestToAnyKart |= IsObjectNearKart(obj, kart, out cantActOnAnyKart);
            if (cantActOnAnyKart)
            {
                closestToAnyKart = false;
                break;
            }
        }

        ToggleObjectVisibility(obj, closestToAnyKart);
    }

    /// <summary>
    /// A cheap straight-line prefilter on both the current and the target position comes first,
    /// then the along-track distance is compared with closestKartDistance, which is lowered
    /// whenever the test passes.
    /// </summary>
    bool IsObjectNearKart(ObjectBase obj, KartBehaviour kart, out bool cantActivate)
    {
        cantActivate = false;
        if (obj == null || kart == null)
            return false;

		Vector3 objectPosition = obj.transform.position;
		Vector3 kartPosition = kart.transform.position;
		Vector3 distanceObjPosToKartPos = kartPosition - objectPosition;
		Vector3 distanceObjTargetPosToKartPos = kartPosition - obj.targetPosition;

		// This is 26.6 squared; the object is rejected only if both its current position and its
		// target position are farther than 26.6 units from the kart.
		float maxSquareMagnitude = 707.56f;
        //if the object is in a distance so beyond we don't need to check anything
		if (distanceObjPosToKartPos.sqrMagnitude > maxSquareMagnitude && distanceObjTargetPosToKartPos.sqrMagnitude > maxSquareMagnitude)
		{
			return false;
		}
		
		float kartTrackDistance = kart.trackable.m_currWaypointSegment.DistanceFromStart;
        //test distance from the object to the kart
        float dist = Mathf.Abs(kartTrackDistance - obj.trackDistanceFromStart);
        // Example: kart at 120 along the track, object at 117, threshold 6. The distance of 3
        // passes, and the threshold for later karts on this visit becomes 3.
        if (dist < obj.closestKartDistance)
        {
            obj.closestKartDistance = dist;
            return true;
        }

        //check if the culling manager is carrying out the comparison between a kart in the start of the track
        //with objects in the end (because the track is looping)
        dist = Mathf.Abs(kartTrackDistance - (obj.trackDistanceFromStart + TrackBehaviour.Distance()));
        // This test adds one track length to the object's distance: on a 500-long track, a kart at
        // 498 and an object at 1 give 498 against 501, a gap of 3.
        if (dist < obj.closestKartDistance)
        {
            obj.closestKartDistance = dist;
            return true;
        }
        
        return false;
    }

    #endregion

    #region Public Methods
    public void Clear()
    {
        m_trackObjects.Clear();
    }

    public void AddTrackObject(ObjectBase trackObj)
    {
        m_trackObjects.Add(trackObj);
    }

    /// <summary>
    /// Calls EnableObject or DisableObject only when the state changes, so repeated visits with the
    /// same result do nothing.
    /// </summary>
    public void ToggleObjectVisibility(ObjectBase obj, bool option)
    {
        if (option && !obj.IsEnabled())
        {
            obj.EnableObject();
        }
        else if (!option && obj.IsEnabled())
        {
            obj.DisableObject();
        }
    }

    #endregion


}

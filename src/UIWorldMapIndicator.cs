/*
 * Places a map marker for a position in the 3D world. It brackets that position between the
 * nearest portals in the same row and interpolates between those portals' button positions on the
 * world map. PositionIndicator picks the bracket, Get2DPortalLocation finds each portal's entry in
 * the selected tab, CalculatePosSamePlane interpolates and sets the orientation angle, and
 * PositionIndicatorLabel shows or hides the label. float.MaxValue marks "no position" and "no
 * angle". UIWorldMap calls ForceMapIndicatorUpdate on tab changes and RefreshUpdate every frame.
 * RefreshUpdate only fires for frequent-update indicators, once UpdateDelay seconds have passed
 * since the last forced update.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// User interface world map indicator used to locate neighborhood.
/// </summary>
public class UIWorldMapIndicator : UILabel
{
    /// <summary>
    /// Seconds between repeated updates. It is used only when NeedFrequentUpdate is set.
    /// </summary>
    public float UpdateDelay = 1f;
    public bool NeedFrequentUpdate;
    public Vector2 PositionOffset;
    
    protected UIWorldMap _worldMap;
    float _angleOrientation;
    /// <summary>
    /// Starts at float.MaxValue so RefreshUpdate never fires until ForceMapIndicatorUpdate records
    /// a real time.
    /// </summary>
    float _lastUpdateTime = float.MaxValue;

    public float GetAngleOrientation()
    {
        return _angleOrientation;
    }

    protected override void Init()
    {
        base.Init();
        // The map is taken from two levels up. GetComponent returns null if that transform has no
        // UIWorldMap, and the portal lookups below would then fail.
        _worldMap = transform.parent.parent.GetComponent<UIWorldMap>();
    }

    /// <summary>
    /// Calculates the position on the plane
    /// </summary>
    /// <param name="indicatorPos">Indicator world position</param>
    /// <returns>Indicator map position</returns>
    protected Vector2 PositionIndicator(Vector3 indicatorPos)
    {
        // Search neighborhood portals
        GameObject portalLeft = null;
        GameObject portalRight = null;
        List<GameObject> neighborhoods = new List<GameObject>();
        foreach (GameObject portal in GameFlow.PortalObjects.Values)
        {
            // Portals within 2 units on z count as the same row; all others are ignored.
            if (Mathf.Abs(indicatorPos.z - portal.transform.position.z) < 2f)
            {
                neighborhoods.Add(portal);
            }
        }

        // Only neighborhood portal ordered by x position
        neighborhoods.Sort((a, b) => { return a.transform.position.x.CompareTo(b.transform.position.x); });
        // With portals at x 0, 10 and 20, an indicator at 15 gets left 10 and right 20. One at -5
        // takes the first branch and gets 0 and 10, both to its right.
        if (neighborhoods.Count > 0)
        {
            bool found = false;
            for (int i = 0; i < neighborhoods.Count; ++i)
            {
                if (indicatorPos.x < neighborhoods[i].transform.position.x)
                {
                    // Left of every portal, the first two are used, so the ratio later goes above
                    // 1 and extrapolates past the left one.
                    if (i == 0)
                    {
                        portalLeft = neighborhoods[i];
                        portalRight = (i + 1) < neighborhoods.Count ? neighborhoods[i + 1] : null;
                    }
                    else
                    {
                        portalLeft = neighborhoods[i - 1];
                        portalRight = neighborhoods[i];
                    }
                    found = true;
                    break;
                }
            }

            // If not found, indicator is on the right side of the last neighborhood portal
            if (!found)
            {
                // At x 25 with portals at 0, 10 and 20 this picks 10 and 20. With a single portal,
                // left stays null.
                portalRight = neighborhoods[neighborhoods.Count - 1];
                portalLeft = (neighborhoods.Count - 2) >= 0 ? neighborhoods[neighborhoods.Count - 2] : null;
            }
        }

        // The current level's id, needed to match map entries to this level.
        int currentLevelID = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
        WorldMapPortalPointInfo leftPortal = Get2DPortalLocation(portalLeft, currentLevelID);
        WorldMapPortalPointInfo rightPortal = Get2DPortalLocation(portalRight, currentLevelID);

        return CalculatePosSamePlane(portalLeft, portalRight, leftPortal, rightPortal, indicatorPos);
    }

    WorldMapPortalPointInfo Get2DPortalLocation(GameObject portalGameObject, int levelID)
    {
        WorldMapPortalPointInfo worldMapPortalPointInfo = null;
        if (portalGameObject != null)
        {
            // Search for Portal object
            int goId = int.Parse(portalGameObject.GetComponent<ObjectUniqueId>().ObjectId);
            foreach (WorldMapPortalPointInfo infos in _worldMap.GetCurrentTribePortals())
            {
                // An entry must be searchable, match both id and level, and have a non-zero button
                // position.
                if (infos.AddPortalInSearchList && infos.PortalID == goId && infos.LevelID == levelID && infos.PortalButtonPosition != Vector2.zero)
                {
                    // An InvisiblePortal entry is returned at once; otherwise the last other match
                    // is kept.
                    if (infos.name.Contains("InvisiblePortal"))
                    {
                        return infos;
                    }
                    else
                    {
                        worldMapPortalPointInfo = infos;
                    }
                }
            }
        }
        return worldMapPortalPointInfo;
    }

    /// <summary>
    /// Calculates the position on the plane
    /// </summary>
    /// <param name="portalLeft">Left bracket neighborhood portal</param>
    /// <param name="portalRight">Right bracket neighborhood portal</param>
    /// <param name="leftPortal2D">Position on the 2D map</param>
    /// <param name="rightPortal2D">Position on the 2D map</param>
    /// <param name="indicatorPos">Owner position in real world</param>
    /// <returns>The position on the plane</returns>
    Vector2 CalculatePosSamePlane(GameObject portalLeft, GameObject portalRight, WorldMapPortalPointInfo leftPortal2D, WorldMapPortalPointInfo rightPortal2D, Vector3 indicatorPos)
    {
        Vector2 worldMapPosition = new Vector2(float.MaxValue, float.MaxValue);
        _angleOrientation = float.MaxValue;
        if (leftPortal2D != null && rightPortal2D != null)
        {
            // The ratio is 0 at the right portal and 1 at the left.
            float ratioHorizontal = (portalRight.transform.position.x - indicatorPos.x) / (portalRight.transform.position.x - portalLeft.transform.position.x);
            // For example, left at x 0 with map position (100, 50), right at x 10 with (200, 80)
            // and the indicator at 2.5: ratio (10-2.5)/10 = 0.75, X = (100-200)*0.75+200 = 125 and
            // Y = (50-80)*0.75+80 = 57.5.
            float worldMapPositionX = (leftPortal2D.PortalButtonPosition.x - rightPortal2D.PortalButtonPosition.x) * ratioHorizontal + rightPortal2D.PortalButtonPosition.x;
            float worldMapPositionY = (leftPortal2D.PortalButtonPosition.y - rightPortal2D.PortalButtonPosition.y) * ratioHorizontal + rightPortal2D.PortalButtonPosition.y;
            worldMapPosition = new Vector2(worldMapPositionX, worldMapPositionY);

            // Compute indicator orientation
            Vector2 vApdB = new Vector2(rightPortal2D.PortalButtonPosition.x - leftPortal2D.PortalButtonPosition.x, leftPortal2D.PortalButtonPosition.y - rightPortal2D.PortalButtonPosition.y);
            // vApdB takes left minus right for y, flipping its sign. With the example above the
            // vector is (100, -30), giving atan(-0.3), about -16.7 degrees.
            _angleOrientation = Mathf.Atan(vApdB.y / vApdB.x) * Mathf.Rad2Deg;
            // Atan only covers -90 to 90 degrees, so 180 is added when the right portal sits left
            // of the left one on the map.
            if (rightPortal2D.PortalButtonPosition.x < leftPortal2D.PortalButtonPosition.x)
            {
                _angleOrientation += 180.0f;
            }
        }
        else if (leftPortal2D != null)
        {
            // Indicator at the left of first tribe portal
            worldMapPosition = leftPortal2D.PortalButtonPosition;
        }
        else if (rightPortal2D != null)
        {
            // Indicator at the right of last tribe portal
            worldMapPosition = rightPortal2D.PortalButtonPosition;
        }

        // With one map entry the marker sits on that portal and _angleOrientation stays
        // float.MaxValue. With none, both coordinates stay float.MaxValue.
        return worldMapPosition;
    }

    /// <summary>
    /// Positions the indicator label
    /// </summary>
    /// <param name="position">Position.</param>
    protected void PositionIndicatorLabel(Vector2 position)
    {
        // Either coordinate at float.MaxValue hides the label.
        if (position.x != float.MaxValue && position.y != float.MaxValue)
        {
            // The offset is added before rounding to whole units; for example 125.4 plus an offset
            // of 3 gives 128.
            SetPosition(Mathf.Round(position.x + PositionOffset.x), Mathf.Round(position.y + PositionOffset.y));
            SetDisplay(true);
        }
        else
        {
            SetDisplay(false);
        }
    }

    public void RefreshUpdate()
    {
        // For example, with a forced update at time 10 and UpdateDelay 1, the next refresh fires
        // on the first frame after time 11.
        if (NeedFrequentUpdate && _lastUpdateTime + UpdateDelay < Time.time)
        {
            ForceMapIndicatorUpdate();
        }
    }

    public virtual void ForceMapIndicatorUpdate()
    {
        // This version only stamps the time. UIWorldMap's ChangeTab calls it on every indicator.
        _lastUpdateTime = Time.time;
    }
}

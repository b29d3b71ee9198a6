/*
 * Builds, caches and displays a scrollable map of a tribe's quest lines. Each quest is a node, and
 * each line is a row of nodes placed on a grid of horizontal slots and vertical rows.
 * DrawQuestLines either reattaches a map GameObject parked in GameFlow.QuestCatalog.QuestLineMap
 * for that tribe, or instantiates a new one and lays it out. Layout puts main lines on row 0 and
 * packs their side lines into free rows, using _graphInfos as a row-occupancy table. After layout,
 * node textures are refreshed from the quest manager, and the active quest is highlighted and
 * scrolled to. Update pans the map with left-button drags, clamps it inside the viewport, and
 * reports a drag to the tutorial. When another tribe is drawn or the menu closes, the shown map is
 * deactivated and stored back in the catalog under its tribe.
 */
using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/Menu/UIQuestLineMap")]
public class UIQuestLineMap : TutorialElement
{
    /// <summary>
    /// Resting offset of the map inside the viewport. It is also the upper bound of the clamp in
    /// Update, so the map can never be pulled right of x = 15 or below y = 30.
    /// </summary>
    private const float TOP_OFFSET = 30f;
    private const float LEFT_OFFSET = 15f;

    /// <summary>
    /// Width of one grid slot: a node at slot n sits at n * 66, so slot 3 is at x = 198.
    /// </summary>
    private const float SPACE_BETWEEN_NODE = 66f;
    /// <summary>
    /// Height of one row: a line at depth 2 sits at y = 100 inside the map.
    /// </summary>
    private const float SPACE_BETWEEN_SUBQUESTS = 50f;

    /// <summary>
    /// Textures indexed by QuestLineElement values (also by the raw indices 4, 9, 10 and 11 in
    /// UpdateQuestNodeState), so the array must have at least as many entries as the highest index
    /// used, in enum order.
    /// </summary>
    public Texture2D[] QuestLineElements;

    public GameObject uiQuestLineMapPrefab;
    public GameObject uiNodePrefab;
    public GameObject uiNodeBarPrefab;
    public GameObject uiNodeBarNextPrefab;
    public GameObject uiNodeSplitPrefab;
    public GameObject uiNodeSplitStraightPrefab;
    public GameObject uiQuestLineTitlePrefab;
    public GameObject uiQuestLineContainerPrefab;
    public GameObject uiRewardItemPrefab;

    /// <summary>
    /// Viewport: this object's own UIContainer. The map container is its child while shown, and its
    /// size bounds the clamp in Update.
    /// </summary>
    private UIContainer _mainContainer;
    /// <summary>
    /// Components of the currently attached map GameObject. _mapList being null means no map is
    /// attached, and UpdateActiveQuest and CloseMenu then do nothing.
    /// </summary>
    private UIQuestMapList _mapList;
    private UIContainer _mapContainer;
    private UIButton _questLineHighlight;

    private bool _init = false;
    /// <summary>
    /// Set by a drag or a recenter; the next Update clamps the map once and clears it.
    /// </summary>
    private bool _positionUpdated = false;
    /// <summary>
    /// Tracks one drag gesture, from the first position change until the left button is up, so
    /// Update can tell whether the map moved more than 5 units.
    /// </summary>
    private bool _draggingOnMap = false;
    private Vector2 _dragStartPos = Vector2.zero;
    /// <summary>
    /// Vector2.zero doubles as "no drag in progress"; Update compares against it before computing a
    /// delta.
    /// </summary>
    private Vector2 _lastMousePosition = Vector2.zero;

    /// <summary>
    /// Tribe of the map now shown; None means BackupCurrentMap has nothing to store.
    /// </summary>
    private TribeType _currentTribe = TribeType.None;
    private int _currentActiveQuestId = -1;

    /// <summary>
    /// Quest lines added during the current AddSideQuestSection call, so the whole section can be
    /// shifted down together once its rows are chosen.
    /// </summary>
    private List<UIQuestLine> _uiCurrentSecondaryQuestLine = new List<UIQuestLine>();
    /// <summary>
    /// Extent of the current section: x is the furthest slot reached, measured from row 0's
    /// FirstNodePosIndex, and y is the deepest relative depth, i.e. how many rows the section
    /// needs.
    /// </summary>
    private Vector2 _uiCurrentSecondaryQuestLineSize = Vector2.zero;

    /// <summary>
    /// Right edge of the widest line container whose last quest was placed; BuildNewQuestLineGraph
    /// adds it to the left shift to get the map width.
    /// </summary>
    private float _maxGraphX = float.MinValue;

    /// <summary>
    /// One entry per row of the map. Index 0 is the main quest line row, and further rows are
    /// appended on demand by GetAvailableDepth.
    /// </summary>
    private List<GraphInfos> _graphInfos = new List<GraphInfos>();

    /// <summary>
    /// Runs its body only once per component. The active quest id is read here only at first use;
    /// afterwards it changes only through UpdateActiveQuest.
    /// </summary>
    public void Init()
    {
        if (_init)
        {
            return;
        }

        _mainContainer = GetComponent<UIContainer>();

        // Tutorial highlight child, shown by TutorialEntrySetting and hidden once the player drags
        // the map.
        _questLineHighlight = _mainContainer.transform.FindChild("QuestLineHighlight").GetComponent<UIButton>();

        _currentActiveQuestId = GameFlow.QuestManager.ActiveQuestID;
        GameFlow.QuestCatalog.UpdateQuestLinesForCharacter();

        _init = true;
    }

    public void DrawQuestLines(TribeType tribe)
    {
        // Init is idempotent, so every draw can call it safely.
        Init();

        // GetQuestLine first parks the map shown now, then attaches either a cached map (true) or
        // an empty new one (false). Only an empty map needs building.
        if (!GetQuestLine(tribe))
        {
            BuildNewQuestLineGraph(tribe);
        }

        // Node textures are recomputed even for a cached map, because quest progress may have
        // changed since it was stored.
        UpdateQuestNodeState();

        _mainContainer.SetEnableUI(true);
        // Set only after GetQuestLine, because BackupCurrentMap inside it must still see the
        // previous tribe to file the old map under the right key.
        _currentTribe = tribe;

        // Reset to the resting offset before recentering. UpdateActiveQuest then moves the map to
        // the active quest, and Update clamps that position.
        _mapContainer.RenderWindow.WindowParams.x = LEFT_OFFSET;
        _mapContainer.RenderWindow.WindowParams.y = TOP_OFFSET;

        UpdateActiveQuest(_currentActiveQuestId);

        _mainContainer.SetDisplay(true);
    }

    /// <summary>
    /// Lays out every valid quest line of the tribe on the freshly created map, then sizes the map
    /// and shifts all children so the leftmost slot has non-negative x.
    /// </summary>
    private void BuildNewQuestLineGraph(TribeType tribe)
    {
        // Starts over with only row 0. _maxGraphX restarts too, so widths from a previously built
        // tribe are not carried over.
        _graphInfos.Clear();
        _graphInfos.Add(new GraphInfos());
        _maxGraphX = float.MinValue;

        foreach (QuestLineGraph parentQuestLine in GameFlow.QuestCatalog.SortedQuestLine)
        {
            if (tribe != parentQuestLine.Description.TribeType)
            {
                continue;
            }

            if (!ValidQuestLine(parentQuestLine.Description))
            {
                continue;
            }

            // A main line goes on row 0, and its own secondary lines become side sections hanging
            // from it.
            if (parentQuestLine.Description.QuestType == QuestType.Main)
            {
                AddMainQuestLine(parentQuestLine.Description);

                foreach (QuestLineGraph secondaryQuestLine in parentQuestLine.SecondaryQuestLines)
                {
                    AddSideQuestSection(secondaryQuestLine, parentQuestLine);
                }
            }
            else
            {
                // A non-main top-level line has no explicit parent; AddSideQuestSection attaches
                // it to the main line last placed on row 0.
                AddSideQuestSection(parentQuestLine, null);
            }
        }

        _mapContainer.UpdateChilds();
        // Row 0's FirstNodePosIndex is zero or negative because each main line is placed to the
        // left of the previous one. Example: lines of 3 and 4 quests give -4 then -9, so the shift
        // is -(-9 - 1) * 66 = 660, and width = 660 + _maxGraphX.
        _mapContainer.RenderWindow.WindowParams.width = -1f * ((_graphInfos[0].FirstNodePosIndex - 1) * SPACE_BETWEEN_NODE) + _maxGraphX;
        // 50 per row plus 25 for the downward shift applied below; for 3 rows the height is 175.
        _mapContainer.RenderWindow.WindowParams.height = (_graphInfos.Count * SPACE_BETWEEN_SUBQUESTS + 25f);

        // Applies the same 660-style shift and the 25 downward offset to every child, so slot -10
        // lands at x = 0.
        _mapContainer.GetChilds().ForEach(delegate(UIBaseComponent questLine)
                                              {
                                                  questLine.RenderWindow.WindowParams.x += -1f * ((_graphInfos[0].FirstNodePosIndex - 1) * SPACE_BETWEEN_NODE);
                                                  questLine.RenderWindow.WindowParams.y += 25f;
                                              });
    }

    /// <summary>
    /// Places one side section: a side line and all its nested lines. They are first laid out with
    /// depths relative to the parent, then moved down as a block to the rows GetAvailableDepth
    /// reserves.
    /// </summary>
    private void AddSideQuestSection(QuestLineGraph questLineData, QuestLineGraph origineQuestLine)
    {
        // Per-section state; AddQuestLine accumulates into these for each line of this section
        // only.
        _uiCurrentSecondaryQuestLine.Clear();
        _uiCurrentSecondaryQuestLineSize = Vector2.zero;

        QuestLineDescription parentQuestLineDescription;
        if (origineQuestLine == null)
        {
            // With no origin, the parent is the main line whose id row 0 holds, i.e. the last one
            // added by AddMainQuestLine.
            parentQuestLineDescription = GameFlow.QuestCatalog.GetQuestLineData(_graphInfos[0].QuestLineId);
        }
        else
        {
            parentQuestLineDescription = origineQuestLine.Description;
        }

        // Forces the section's first line to depth parent + 1. AddSideQuestLines then takes its
        // else branch and adds no straight connectors for it.
        _mapList.QuestLineNodes[parentQuestLineDescription.Id].GraphInfo.QuestChildGraphDepth = 1;
        AddSideQuestLines(questLineData, parentQuestLineDescription, origineQuestLine != null);

        // The section occupies relative depths 1 to _uiCurrentSecondaryQuestLineSize.y, so each
        // piece is moved by (depth - 1) rows. Example: depth 3 moves a line at relative depth 1
        // from y = 50 to y = 150.
        int depth = GetAvailableDepth(questLineData, parentQuestLineDescription, (origineQuestLine != null));

        foreach (UIQuestLine l in _uiCurrentSecondaryQuestLine)
        {
            if (l.Container != null)
            {
                l.Container.RenderWindow.WindowParams.y += (depth - 1) * SPACE_BETWEEN_SUBQUESTS;
            }

            if (l.Title != null)
            {
                l.Title.RenderWindow.WindowParams.y += (depth - 1) * SPACE_BETWEEN_SUBQUESTS;
            }

            if (l.SplitLabel != null)
            {
                l.SplitLabel.RenderWindow.WindowParams.y += (depth - 1) * SPACE_BETWEEN_SUBQUESTS;
            }

            l.SplitStraightLabel.ForEach(delegate(UILabel splitLabel)
                                             {
                                                 splitLabel.RenderWindow.WindowParams.y += (depth - 1) * SPACE_BETWEEN_SUBQUESTS;
                                             });
        }
    }

    /// <summary>
    /// Recursively adds a quest line and its valid nested lines below a parent line. It uses the
    /// parent's GraphInfo to pick the start slot and row, and records the last child's row and
    /// joint in that GraphInfo for later siblings.
    /// </summary>
    private void AddSideQuestLines(QuestLineGraph questLineData, QuestLineDescription origineQuestLine, bool splitSectionNeeded)
    {
        int firstQuestPosition = 0;
        int graphDepth = 0;
        int addSplitStraightCount = 0;

        bool addSplitSection = splitSectionNeeded;

        // The line starts at the parent's first slot plus its join order; negative join orders
        // count as 0. Example: parent at slot -9 with join order 2 gives slot -7.
        firstQuestPosition = _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.firstQuestGraphIndex + Mathf.Max(0, questLineData.Description.JointOrder);
        // QuestChildGraphDepth holds the absolute row of the parent's last placed child (or 1 for
        // a fresh section), added to the parent's own row.
        graphDepth = _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.QuestGraphDepth + _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.QuestChildGraphDepth;

        // Add split order between next quest and the end of the quest line
        if (_mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.QuestChildGraphDepth == 0)
        {
            // If the line joins at or past the parent's last quest (join order 5 on a 5-quest
            // line), it continues the parent's row: no split is drawn, and a "next" bar is
            // appended after the parent's last node.
            if (questLineData.Description.JointOrder >= GameFlow.QuestCatalog.GetQuestLineTotalQuestCount(origineQuestLine))
            {
                addSplitSection = false;
                AddNextBarNode(origineQuestLine.Id);
            }
            else
            {
                // Joining before the end drops the line one row below the parent; join order 2 on
                // a 5-quest line at row 1 gives row 2.
                graphDepth++;
            }
        }
        else
        {
            // Add split order to the curved split section
            if ((splitSectionNeeded) && (_mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.QuestChildGraphDepth > 1) &&
                (firstQuestPosition != _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.ChildJointIndex))
            {
                // When the split is needed, the parent already has a child deeper than one row,
                // and this line joins at a different slot, straight connectors are drawn from this
                // row up through the rows in between. Example: child depth 3 gives 2 connectors.
                addSplitStraightCount = _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.QuestChildGraphDepth - 1;
            }
        }

        // Overwrites the parent's record with this child's absolute row and join order, which the
        // next sibling reads.
        _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.QuestChildGraphDepth = graphDepth;
        _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.ChildJointIndex = questLineData.Description.JointOrder;

        AddQuestLine(questLineData.Description, firstQuestPosition, graphDepth, addSplitSection, addSplitStraightCount);

        // Nested lines always get a split section, and are skipped when hidden, one-time or empty.
        foreach (QuestLineGraph secondaryQuestLine in questLineData.SecondaryQuestLines)
        {
            if (!ValidQuestLine(secondaryQuestLine.Description))
            {
                continue;
            }

            AddSideQuestLines(secondaryQuestLine, questLineData.Description, true);
        }
    }

    /// <summary>
    /// Reserves _uiCurrentSecondaryQuestLineSize.y consecutive rows for the current section and
    /// returns the first one. With fillVoid, it also draws straight connectors in the rows between
    /// row 0 and that row, so the section links visually to its joint.
    /// </summary>
    private int GetAvailableDepth(QuestLineGraph questLineData, QuestLineDescription origineQuestLine, bool fillVoid)
    {
        int startIndex = 0;
        int emptyIndex = 0;

        // Counts a run of consecutive free rows. A row is free if it was never used
        // (FirstNodePosIndex 0) or if the section's right end lies left of where that row's
        // occupant starts. Rows already taken under the current main line are skipped without
        // breaking the run.
        foreach (GraphInfos gInfo in _graphInfos)
        {
            if (gInfo.CurrentMainQuestLineAssigned)
            {
                continue;
            }

            if ((gInfo.FirstNodePosIndex == 0) ||
                (_mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.firstQuestGraphIndex + _uiCurrentSecondaryQuestLineSize.x < gInfo.FirstNodePosIndex))
            {
                emptyIndex++;
            }
            else
            {
                emptyIndex = 0;
            }

            if (emptyIndex >= _uiCurrentSecondaryQuestLineSize.y)
            {
                // The run ends at this row, so it started size.y - 1 rows earlier. Example:
                // needing 2 rows and finding rows 2 and 3 free gives 3 - 1 = 2.
                startIndex = _graphInfos.IndexOf(gInfo) - ((int) _uiCurrentSecondaryQuestLineSize.y - 1);
                break;
            }
        }

        // Row 0 is always taken by the main line, so 0 here means no run was found. The section
        // then starts after the rows in use, reusing any free rows at the end. Example: 2 rows in
        // list, the last one free, 2 needed gives 2 - 1 = 1, and the loop below appends row 2.
        if (startIndex == 0)
        {
            startIndex = _graphInfos.Count - emptyIndex;
        }

        for (int i = startIndex; i < startIndex + _uiCurrentSecondaryQuestLineSize.y; i++)
        {
            // Grows the row table when the reserved range runs past its end.
            while (i >= _graphInfos.Count)
            {
                _graphInfos.Add(new GraphInfos());
            }

            _graphInfos[i].CurrentMainQuestLineAssigned = true;
            // Only the first reserved row is the one directly linked to the joint; deeper rows
            // belong to nested lines of the section.
            _graphInfos[i].DirectQuestLinked = (i == startIndex);
            _graphInfos[i].FirstNodePosIndex = _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.firstQuestGraphIndex + questLineData.Description.JointOrder;
        }

        if (fillVoid)
        {
            // Walks upward from the section's first row to row 1. Any row that is not directly
            // linked, or whose occupant starts right of this joint, is claimed and gets a straight
            // connector at the joint's slot. The first row itself was just set to this joint, so
            // it never gets one.
            for (int i = startIndex; i > 0; i--)
            {
                if ((!_graphInfos[i].DirectQuestLinked) ||
                    (_graphInfos[i].FirstNodePosIndex > _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.firstQuestGraphIndex + questLineData.Description.JointOrder))
                {
                    _graphInfos[i].CurrentMainQuestLineAssigned = true;
                    _graphInfos[i].DirectQuestLinked = true;
                    _graphInfos[i].FirstNodePosIndex = _mapList.QuestLineNodes[origineQuestLine.Id].GraphInfo.firstQuestGraphIndex + questLineData.Description.JointOrder;

                    GameObject uiSplit = (GameObject) Instantiate(uiNodeSplitStraightPrefab, transform.position, Quaternion.identity);
                    UILabel splitLabel = uiSplit.GetComponent<UILabel>();
                    splitLabel.RenderWindow.WindowParams.x += _graphInfos[i].FirstNodePosIndex * SPACE_BETWEEN_NODE;
                    splitLabel.RenderWindow.WindowParams.y += i * SPACE_BETWEEN_SUBQUESTS;
                    splitLabel.transform.parent = _mapContainer.transform;
                }
            }
        }

        return startIndex;
    }

    /// <summary>
    /// Shown lines must not be one-time, must be flagged for the journal, and must contain at least
    /// one quest.
    /// </summary>
    private static bool ValidQuestLine(QuestLineDescription questLine)
    {
        return ((questLine.QuestType != QuestType.OneTime) &&
                (questLine.ShowInJournal) &&
                (GameFlow.QuestCatalog.GetQuestLineTotalQuestCount(questLine) != 0));
    }

    /// <summary>
    /// Records the active quest, restores the previous active node's texture, then scrolls the map
    /// to the node. With no map attached, nothing changes, not even the stored id.
    /// </summary>
    public void UpdateActiveQuest(int activeQuest)
    {
        if (_mapList != null)
        {
            bool questIsInJournal = true;
            ResetCurrentActiveQuest();
            _currentActiveQuestId = activeQuest;

            UIQuestNode qn = _mapList.GetQuestNode(activeQuest);

            // The quest has no node on this map, so the map scrolls to the first displayed quest
            // of its line instead, without the active-quest highlight.
            if (qn == null)
            {
                QuestDescription qd = GameFlow.QuestCatalog.GetQuestData(activeQuest);

                if (qd != null)
                {
                    QuestLineDescription qld = GameFlow.QuestCatalog.GetQuestLineData(qd.QuestLineId);
                    if (qld != null)
                    {
                        questIsInJournal = false;

                        QuestDescription firstQuestToDo = GameFlow.QuestCatalog.GetFirstQuestToDisplay(qld);
                        qn = _mapList.GetQuestNode(firstQuestToDo.Id);
                    }
                }
            }

            if (qn != null)
            {
                UILabel label = qn.Node;

                if (questIsInJournal)
                {
                    label.Style.normal.background = QuestLineElements[(int) QuestLineElement.Node_Active_Quest];
                    // Pulses the node until ResetCurrentActiveQuest calls StopScaling.
                    label.StartScaling(int.MaxValue, 1f, 2f, 0.5f, ScaleableObject.ScaleFromLocation.Center, false, true);
                }

                UIContainer parentContainer = label.transform.parent.GetComponent<UIContainer>();
                // Puts the node's centre one third of the viewport width from the left. Example:
                // viewport 900, container x 660, label x 132, width 40 gives xPos = -300 + 660 +
                // 132 + 20 = 512, so the map x is -512 and the centre lands at 300.
                float xPos = -_mainContainer.RenderWindow.WindowParams.width / 3f + parentContainer.RenderWindow.WindowParams.x + label.RenderWindow.WindowParams.x + label.RenderWindow.WindowParams.width / 2;
                float yPos = _mainContainer.RenderWindow.WindowParams.height / 3f - parentContainer.RenderWindow.WindowParams.y + label.RenderWindow.WindowParams.y + label.RenderWindow.WindowParams.height / 2;

                _mapContainer.RenderWindow.WindowParams.x = -xPos;
                _mapContainer.RenderWindow.WindowParams.y = yPos;
                // Makes the next Update clamp the new position into the viewport bounds.
                _positionUpdated = true;
            }
        }
    }

    /// <summary>
    /// Undoes the active-quest styling of the previously recorded quest, choosing the same textures
    /// UpdateQuestNodeState would use for a finished quest or a quest in the journal.
    /// </summary>
    private void ResetCurrentActiveQuest()
    {
        UIQuestNode qn = _mapList.GetQuestNode(_currentActiveQuestId);

        if (qn != null)
        {
            UILabel label = qn.Node;

            if (GameFlow.QuestManager.IsQuestCompleted(_currentActiveQuestId))
            {
                label.Style.normal.background = QuestLineElements[(int) QuestLineElement.Node_ToBeValidated_Quest];
            }
            else
            {
                label.Style.normal.background = QuestLineElements[(int) QuestLineElement.Node_InJournal_Quest];
            }

            label.StopScaling();
        }
    }

    /// <summary>
    /// Parks the map in the catalog cache and detaches it. The next DrawQuestLines then skips the
    /// backup, because _mapList is null.
    /// </summary>
    public void CloseMenu()
    {
        if (_mapList != null)
        {
            ResetCurrentActiveQuest();
            BackupCurrentMap();
            _mapList = null;
        }
    }

    /// <summary>
    /// Stores the shown map, then attaches the map for the tribe. It returns true only when a
    /// usable cached map was reattached; otherwise an empty new map is attached and false is
    /// returned.
    /// </summary>
    private bool GetQuestLine(TribeType tribe)
    {
        if (_mapList != null)
        {
            ResetCurrentActiveQuest();
            BackupCurrentMap();
        }

        // Redrawing the same tribe works too: BackupCurrentMap has just stored its map, so it is
        // found and reattached at once.
        bool found = GameFlow.QuestCatalog.QuestLineMap.ContainsKey(tribe);

        if (found)
        {
            // A cache entry whose object is gone or lacks either required component is dropped,
            // and its object is destroyed if one still exists, so a fresh map gets built instead.
            if ((GameFlow.QuestCatalog.QuestLineMap[tribe] == null) ||
                (GameFlow.QuestCatalog.QuestLineMap[tribe].GetComponent<UIContainer>() == null) ||
                (GameFlow.QuestCatalog.QuestLineMap[tribe].GetComponent<UIQuestMapList>() == null))
            {
                found = false;
                if (GameFlow.QuestCatalog.QuestLineMap[tribe] != null)
                {
                    Destroy(GameFlow.QuestCatalog.QuestLineMap[tribe].gameObject);
                }

                GameFlow.QuestCatalog.QuestLineMap.Remove(tribe);
            }
        }

        if (found)
        {
            GameObject qlm = GameFlow.QuestCatalog.QuestLineMap[tribe];
            qlm.transform.parent = _mainContainer.transform;
            // The map was deactivated when parked by BackupCurrentMap, so it has to be reactivated
            // along with its children.
            qlm.SetActiveRecursively(true);
				
            _mapContainer = qlm.GetComponent<UIContainer>();
            _mapContainer.UpdateUIParents();
            _mapContainer.SetDisplay(true);
            _mapList = qlm.GetComponent<UIQuestMapList>();
			
            // While shown, the map is not in the cache; BackupCurrentMap adds it back under its
            // tribe.
            GameFlow.QuestCatalog.QuestLineMap.Remove(tribe);
        }
        else
        {
            GameObject qlm = (GameObject) Instantiate(uiQuestLineMapPrefab, transform.position, Quaternion.identity);
            qlm.name = "Map";
            qlm.transform.parent = _mainContainer.transform;
		
            _mapContainer = qlm.GetComponent<UIContainer>();
            _mapContainer.UpdateUIParents();
            _mapList = qlm.GetComponent<UIQuestMapList>();
            // The list gets the same texture array as this component.
            _mapList.QuestLineElements = QuestLineElements;
        }
        _mainContainer.UpdateChilds();
        return found;
    }

    private void BackupCurrentMap()
    {
        // Stores the map only if there is a tribe to key it by and that tribe has no entry yet.
        // The map is hidden, deactivated and reparented under the catalog's transform.
        if (_currentTribe != TribeType.None && !GameFlow.QuestCatalog.QuestLineMap.ContainsKey(_currentTribe))
        {
            _mapContainer.SetDisplay(false);
            _mapContainer.gameObject.SetActiveRecursively(false);
            _mapContainer.transform.parent = GameFlow.QuestCatalog.transform;
            GameFlow.QuestCatalog.QuestLineMap.Add(_currentTribe, _mapContainer.gameObject);
        }
    }

    /// <summary>
    /// Refreshes every top-level line and, recursively, its secondaries. It then reapplies the
    /// active-quest highlight, which the per-node pass overwrites.
    /// </summary>
    public void UpdateQuestNodeState()
    {
        foreach (QuestLineGraph descr in GameFlow.QuestCatalog.SortedQuestLine)
        {
            UpdateQuestLineProgressStatus(descr);
            UpdateInProgressQuestLine(descr);
        }

        UpdateActiveQuest(_currentActiveQuestId);
    }

    /// <summary>
    /// If the next main line is already in progress, marks this line in progress too and shows all
    /// its nodes with the check texture.
    /// </summary>
    private void CheckImpliedProgression(QuestLineGraph questLine)
    {
        if (_mapList.QuestLineNodes.ContainsKey(questLine.Description.Id))
        {
            QuestLineGraph nxtMainQuestLine = GameFlow.QuestCatalog.GetNextMainQuestLine(questLine);
            if ((nxtMainQuestLine != null) &&
                (_mapList.QuestLineNodes.ContainsKey(nxtMainQuestLine.Description.Id)) &&
                (_mapList.QuestLineNodes[nxtMainQuestLine.Description.Id].InProgress))
            {
                _mapList.QuestLineNodes[questLine.Description.Id].InProgress = true;
                UpdateInProgressStatus(questLine.Description.Id, _mapList.QuestLineNodes[questLine.Description.Id], true);
            }
        }
    }

    /// <summary>
    /// Marks a line on the map as in progress once any of these holds: it has no required quests,
    /// any required quest is completed, or its first displayed quest is completed or in the
    /// journal. The flag is only ever set, never cleared, so the styling is applied once.
    /// </summary>
    private void UpdateQuestLineProgressStatus(QuestLineGraph questLine)
    {
        if (_mapList.QuestLineNodes.ContainsKey(questLine.Description.Id))
        {
            List<QuestDescription> requiredQuestList = GameFlow.QuestCatalog.GetAllQuestLineRequiredQuest(questLine.Description);
            QuestDescription firstQuestToDisplay = GameFlow.QuestCatalog.GetFirstQuestToDisplay(questLine.Description);

            bool shouldBeDisplayed = (requiredQuestList.Count == 0);

            if (!shouldBeDisplayed)
            {
                foreach (QuestDescription requiredQuest in requiredQuestList)
                {
                    if (GameFlow.QuestManager.CompletedQuestsList.Contains(requiredQuest.Id))
                    {
                        shouldBeDisplayed = true;
                        break;
                    }
                }
            }

            if ((!_mapList.QuestLineNodes[questLine.Description.Id].InProgress) &&
                (shouldBeDisplayed ||
                 GameFlow.QuestManager.CompletedQuestsList.Contains(firstQuestToDisplay.Id) ||
                 GameFlow.QuestManager.QuestsList.ContainsKey(firstQuestToDisplay.Id)))
            {
                _mapList.QuestLineNodes[questLine.Description.Id].InProgress = true;
                UpdateInProgressStatus(questLine.Description.Id, _mapList.QuestLineNodes[questLine.Description.Id], false);
            }

            // Children are visited only when the parent line is on the map.
            foreach (QuestLineGraph childQuestLine in questLine.SecondaryQuestLines)
            {
                UpdateQuestLineProgressStatus(childQuestLine);
            }
        }
    }

    private void UpdateInProgressQuestLine(QuestLineGraph questLine)
    {
        if (_mapList.QuestLineNodes.ContainsKey(questLine.Description.Id))
        {
            UpdateQuestNodeState(questLine.Description);

            foreach (QuestLineGraph childQuestLine in questLine.SecondaryQuestLines)
            {
                UpdateInProgressQuestLine(childQuestLine);
            }
        }
    }

    /// <summary>
    /// Colors the title by quest type and swaps every node and joint from the grey build textures
    /// to the plain or check textures.
    /// </summary>
    private void UpdateInProgressStatus(int questLineId, UIQuestLine uiQuestLine, bool complete)
    {
        QuestLineDescription questLineInfos = GameFlow.QuestCatalog.GetQuestLineData(questLineId);

        if (uiQuestLine.Title != null)
        {
            uiQuestLine.Title.SetColor(GameFlow.HUDWindow.GetQuestTypeColor(questLineInfos.QuestType));
        }

        foreach (UIQuestNode qNode in uiQuestLine.QuestNodes.Values)
        {
            if (qNode.Node != null)
            {
                qNode.Node.Style.normal.background = QuestLineElements[(int) (complete ? QuestLineElement.Node_Check : QuestLineElement.Node)];
            }

            if (qNode.NodeJoint != null)
            {
                qNode.NodeJoint.Style.normal.background = QuestLineElements[(int) QuestLineElement.Node_Bar];
            }
        }
    }

    /// <summary>
    /// Sets each node's texture from quest state, in this order: completed (check),
    /// IsQuestCompleted (index 10), in the journal (index 9), otherwise available (index 11) when
    /// the player level is high enough and either the previous quest on the line is completed or,
    /// for the first quest, the line has no required quests or any completed one. Nodes matching
    /// none of these keep their current texture.
    /// </summary>
    private void UpdateQuestNodeState(QuestLineDescription questLineInfos)
    {
        foreach (KeyValuePair<int, UIQuestNode> qNode in _mapList.QuestLineNodes[questLineInfos.Id].QuestNodes)
        {
            if (GameFlow.QuestManager.CompletedQuestsList.Contains(qNode.Key))
            {
                qNode.Value.Node.Style.normal.background = QuestLineElements[4];

                if (GameFlow.QuestCatalog.GetLastQuest(questLineInfos).Id == qNode.Key)
                {
                    // Completing the line's last quest marks the whole line completed.
                    _mapList.QuestLineNodes[questLineInfos.Id].Completed = true;
                }
            }
            else if (GameFlow.QuestManager.IsQuestCompleted(qNode.Key))
            {
                qNode.Value.Node.Style.normal.background = QuestLineElements[10];
            }
            else if (GameFlow.QuestManager.QuestsList.ContainsKey(qNode.Key))
            {
                qNode.Value.Node.Style.normal.background = QuestLineElements[9];
            }
            else
            {
                QuestDescription quest = GameFlow.QuestCatalog.GetQuestData(qNode.Key);
                QuestDescription preReqQuest = GameFlow.QuestCatalog.GetPreviousQuestOnQuestLine(questLineInfos, quest);

                if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel >= quest.LevelRequired)
                {
                    if (preReqQuest != null)
                    {
                        if (GameFlow.QuestManager.CompletedQuestsList.Contains(preReqQuest.Id))
                        {
                            qNode.Value.Node.Style.normal.background = QuestLineElements[11];
                        }
                    }
                    else
                    {
                        List<QuestDescription> mainQuestLineRequiredQuestList = GameFlow.QuestCatalog.GetAllQuestLineRequiredQuest(questLineInfos);
                        bool haveCompleteReqQuest = false;

                        foreach (QuestDescription requiredQuest in mainQuestLineRequiredQuestList)
                        {
                            if (GameFlow.QuestManager.CompletedQuestsList.Contains(requiredQuest.Id))
                            {
                                haveCompleteReqQuest = true;
                                break;
                            }
                        }

                        if ((mainQuestLineRequiredQuestList.Count == 0) || (haveCompleteReqQuest))
                        {
                            qNode.Value.Node.Style.normal.background = QuestLineElements[11];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places a main quest line on row 0, one gap slot to the left of the previously placed main
    /// line. Each main line claims a length of quest count + 1 slots.
    /// </summary>
    public void AddMainQuestLine(QuestLineDescription questLine)
    {
        // Clears the row flags but keeps each row's FirstNodePosIndex. Side sections of this main
        // line can then reuse rows from earlier lines, as long as they end left of where the
        // earlier occupants start.
        _graphInfos.ForEach(delegate(GraphInfos graphInfo)
                                {
                                    graphInfo.ResetInfos();
                                });

        QuestDescription firstQuestToDo = GameFlow.QuestCatalog.GetFirstQuestToDisplay(questLine);
        
        int questCount = GameFlow.QuestCatalog.GetQuestLineTotalQuestCount(questLine);

        bool addNextQuestBar = false;
        // The line placed before this one; the "next" bar is added only when that line's previous
        // quest line is this one.
        QuestLineDescription lastQuestLine = GameFlow.QuestCatalog.GetQuestLineData(_graphInfos[0].QuestLineId);
        if (lastQuestLine != null)
        {
            addNextQuestBar = (GameFlow.QuestCatalog.GetPreviousQuestLine(lastQuestLine) == questLine);
        }

        _graphInfos[0].QuestLineId = questLine.Id;
        _graphInfos[0].Lenght = questCount + 1;
        // Example: first line of 3 quests gets 0 - 4 = -4, a second of 4 quests gets -4 - 5 = -9,
        // so its nodes fill slots -9 to -6 and slot -5 is left free for the bar.
        _graphInfos[0].FirstNodePosIndex -= _graphInfos[0].Lenght;
        _graphInfos[0].CurrentMainQuestLineAssigned = true;
        _graphInfos[0].DirectQuestLinked = true;
        _graphInfos[0].InProgress = (GameFlow.QuestManager.QuestsList.ContainsKey(firstQuestToDo.Id) || GameFlow.QuestManager.CompletedQuestsList.Contains(firstQuestToDo.Id));

        AddQuestLine(questLine, _graphInfos[0].FirstNodePosIndex, 0, false, 0);

        // Main lines start with child depth 1 for their side sections.
        _mapList.QuestLineNodes[questLine.Id].GraphInfo.QuestChildGraphDepth = 1;
        
        if (addNextQuestBar)
        {
            AddNextBarNode(_graphInfos[0].QuestLineId);
        }
    }

    /// <summary>
    /// Adds the connector bar after a line's last node, at slot questCount within the line's
    /// container. For a 4-quest line at slot -9 it lands at -5, next to a line starting at -4.
    /// </summary>
    private void AddNextBarNode(int questLineId)
    {
        QuestLineDescription questLineInfos = GameFlow.QuestCatalog.GetQuestLineData(questLineId);

        GameObject uiNode = (GameObject) Instantiate(uiNodeBarNextPrefab, transform.position, Quaternion.identity);
        UILabel label = uiNode.GetComponent<UILabel>();

        int questCount = GameFlow.QuestCatalog.GetQuestLineTotalQuestCount(questLineInfos);
        label.RenderWindow.WindowParams.x += questCount * SPACE_BETWEEN_NODE;

        if (_mapList.QuestLineNodes.ContainsKey(questLineId))
        {
            label.transform.parent = _mapList.QuestLineNodes[questLineId].Container.transform;
        }
    }

    /// <summary>
    /// Creates the container, title, optional split connectors and one node per displayed quest for
    /// a line at the given slot and row. It registers the line in _mapList and in the current
    /// section, and grows the section size.
    /// </summary>
    public void AddQuestLine(QuestLineDescription questLine, int questIndex, int depthIndex, bool addSplitSection, int addSplitStraightCount)
    {
        int questCount = GameFlow.QuestCatalog.GetQuestLineTotalQuestCount(questLine);

        UIQuestLine uiQuestMap = new UIQuestLine();
        uiQuestMap.GraphInfo.firstQuestGraphIndex = questIndex;
        uiQuestMap.GraphInfo.QuestGraphDepth = depthIndex;

        GameObject uiBar = (GameObject) Instantiate(uiQuestLineContainerPrefab, transform.position, Quaternion.identity);
        UIContainer qGroup = uiBar.GetComponent<UIContainer>();
        // Two slots wider than the nodes: 3 quests give 198 + 132 = 330.
        qGroup.RenderWindow.WindowParams.width = questCount * SPACE_BETWEEN_NODE + 132;
        qGroup.transform.parent = _mapContainer.transform;
        qGroup.name = questLine.Id.ToString();

        qGroup.RenderWindow.WindowParams.x = questIndex * SPACE_BETWEEN_NODE;
        qGroup.RenderWindow.WindowParams.y = depthIndex * SPACE_BETWEEN_SUBQUESTS;
        uiQuestMap.Container = qGroup;

        GameObject uiTitle = (GameObject) Instantiate(uiQuestLineTitlePrefab, transform.position, Quaternion.identity);
        UILabel label = uiTitle.GetComponent<UILabel>();
        label.RenderWindow.WindowParams.x += questIndex * SPACE_BETWEEN_NODE;
        label.RenderWindow.WindowParams.y += depthIndex * SPACE_BETWEEN_SUBQUESTS;
        label.SetText(questLine.InGameName);
        Color color = GameFlow.HUDWindow.GetQuestTypeColor(questLine.QuestType);
        color.a = 1f;
        label.SetTextColor(Color.grey);
        uiTitle.transform.parent = _mapContainer.transform;
        uiQuestMap.Title = label;

        // The curved split sits at the line's start. Straight pieces go up one row each, from
        // depth - 1 to depth - count: depth 3 with count 2 gives rows 2 and 1.
        if (addSplitSection)
        {
            GameObject uiSplit = (GameObject) Instantiate(uiNodeSplitPrefab, transform.position, Quaternion.identity);
            UILabel splitLabel = uiSplit.GetComponent<UILabel>();
            splitLabel.RenderWindow.WindowParams.x += questIndex * SPACE_BETWEEN_NODE;
            splitLabel.RenderWindow.WindowParams.y += depthIndex * SPACE_BETWEEN_SUBQUESTS;
            splitLabel.transform.parent = _mapContainer.transform;
            uiQuestMap.SplitLabel = splitLabel;

            for (int i = 1; i <= addSplitStraightCount; i++)
            {
                uiSplit = (GameObject) Instantiate(uiNodeSplitStraightPrefab, transform.position, Quaternion.identity);
                UILabel sLabel = uiSplit.GetComponent<UILabel>();
                sLabel.RenderWindow.WindowParams.x += questIndex * SPACE_BETWEEN_NODE;
                sLabel.RenderWindow.WindowParams.y += ((depthIndex - i) * SPACE_BETWEEN_SUBQUESTS);
                sLabel.transform.parent = _mapContainer.transform;
                uiQuestMap.SplitStraightLabel.Add(sLabel);
            }
        }

        int index = 0;
        // Only quests that must be validated get a node, so index counts displayed quests and need
        // not equal a quest's order in the line.
        foreach (QuestDescription quest in GameFlow.QuestCatalog.QuestLines[questLine])
        {
            if (!quest.HasToBeValidated())
            {
                continue;
            }

            UIQuestNode uiNode = new UIQuestNode();

            GameObject uiQuestNode = (GameObject) Instantiate(uiNodePrefab, transform.position, Quaternion.identity);
            uiQuestNode.name = quest.Id.ToString();

            label = uiQuestNode.GetComponent<UILabel>();
            UIInspectable inspectable = uiQuestNode.GetComponent<UIInspectable>();
            // Inspecting a node reports to the map list object.
            inspectable.informationObject = _mapList.gameObject;

            label.RenderWindow.WindowParams.x += index * SPACE_BETWEEN_NODE;
            label.Style.normal.background = QuestLineElements[(int) QuestLineElement.Node_Grey];
            uiNode.Node = label;

            int questPosInQuestLine = GameFlow.QuestCatalog.GetQuestLineOrder(quest, questLine);
            // Every node except the line's last gets a bar to its right. The last one updates the
            // widest right edge and may show the first reward item that has an icon.
            if (questPosInQuestLine != questCount)
            {
                GameObject uiNodeBar = (GameObject) Instantiate(uiNodeBarPrefab, transform.position, Quaternion.identity);
                UILabel barLabel = uiNodeBar.GetComponent<UILabel>();
                barLabel.RenderWindow.WindowParams.x += index * SPACE_BETWEEN_NODE;
                barLabel.Style.normal.background = QuestLineElements[(int) QuestLineElement.Node_Bar_Grey];
                uiNodeBar.transform.parent = qGroup.transform;
                uiNode.NodeJoint = barLabel;
            }
            else
            {
                float xPos = qGroup.RenderWindow.WindowParams.x + qGroup.RenderWindow.WindowParams.width;
                if (xPos > _maxGraphX)
                {
                    _maxGraphX = xPos;
                }

                if (quest.RewardItems.Count > 0)
                {
                    ItemDescription rewardItem = null;
                    foreach (var rewardEntry in quest.RewardItems)
                    {
                        if (rewardEntry.Key != null)
                        {
                            rewardItem = rewardEntry.Key;
                            break;
                        }
                    }

                    if ((rewardItem != null) && (GameFlow.IconBankManager.GetItemIcon(rewardItem.PrefabName) != null))
                    {
                        GameObject uiRewardNode = (GameObject) Instantiate(uiRewardItemPrefab, transform.position, Quaternion.identity);
                        UILabel rewardLabel = uiRewardNode.GetComponent<UILabel>();
                        UIItemInspector itemInspector = uiRewardNode.GetComponent<UIItemInspector>();
                        rewardLabel.RenderWindow.WindowParams.x += index * SPACE_BETWEEN_NODE;
                        rewardLabel.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(rewardItem.PrefabName);
                        itemInspector.SetItem(rewardItem);

                        Color rewardColor;

                        // Half-brightness opaque grey until the quest is completed, white
                        // afterwards. This color is set only here; the refresh methods do not
                        // touch Reward.
                        if (!GameFlow.QuestManager.CompletedQuestsList.Contains(quest.Id))
                        {
                            rewardColor = (Color.grey * 0.5f);
                            rewardColor.a = 1f;
                        }
                        else
                        {
                            rewardColor = Color.white;
                        }
                        rewardLabel.SetColor(rewardColor);
                        uiRewardNode.transform.parent = qGroup.transform;
                        uiQuestMap.Reward = rewardLabel;
                    }
                }
            }

            uiQuestNode.transform.parent = qGroup.transform;

            uiQuestMap.QuestNodes.Add(quest.Id, uiNode);

            index++;
        }

        qGroup.UpdateChilds();
        _mapList.QuestLineNodes.Add(questLine.Id, uiQuestMap);
        _uiCurrentSecondaryQuestLine.Add(uiQuestMap);

        // Example: line at slot -7 with 3 quests, row 0 starting at -9, gives x = 5 slots; y
        // records the deepest row so far.
        _uiCurrentSecondaryQuestLineSize.x = Mathf.Max(((questIndex + questCount) - _graphInfos[0].FirstNodePosIndex), _uiCurrentSecondaryQuestLineSize.x);
        _uiCurrentSecondaryQuestLineSize.y = Mathf.Max(depthIndex, _uiCurrentSecondaryQuestLineSize.y);
    }

    /// <summary>
    /// Runs only while initialized and displayed. Input is read only when no tutorial is running or
    /// this object holds tutorial focus.
    /// </summary>
    public void Update()
    {
        if (!_init || !_mainContainer.GetDisplay())
        {
            return;
        }

        if (!TutorialData.IsTutorialInProgress() || TutorialData.TutorialFocus.Contains(gameObject))
        {
            Vector2 mousePosition = GameFlow.Manager.GUIMousePosition;
            // Mirrors y against 600 before drag deltas are computed from it.
            mousePosition.y = 600f - mousePosition.y;

            Vector2 moveVector = Vector2.zero;
            // A press inside the viewport starts a drag; holding the button applies the delta
            // since the last frame; anything else clears the drag.
            if (Input.GetMouseButtonDown((int) UIMouseEventsHandler.MouseButtons.Left) && _mainContainer.MouseInsideUI)
            {
                _lastMousePosition = mousePosition;
            }
            else if (!_lastMousePosition.Equals(Vector2.zero) && Input.GetMouseButton((int) UIMouseEventsHandler.MouseButtons.Left))
            {
                moveVector = mousePosition - _lastMousePosition;
                _lastMousePosition = mousePosition;
            }
            else
            {
                _lastMousePosition = Vector2.zero;
            }

            if (!moveVector.Equals(Vector2.zero))
            {
                _positionUpdated = true;
                _mapContainer.RenderWindow.WindowParams.x += moveVector.x;
                _mapContainer.RenderWindow.WindowParams.y += moveVector.y;
            }

            if (_positionUpdated)
            {
                // A recenter from UpdateActiveQuest also starts this tracking. It then ends on the
                // same frame when the button is up, and any clamp applied in between counts toward
                // the 5-unit distance.
                if (!_draggingOnMap)
                {
                    _draggingOnMap = true;
                    _dragStartPos = _mapContainer.GetPosition();
                }

                _positionUpdated = false;

                if (_mapContainer.RenderWindow.WindowParams.width > _mainContainer.RenderWindow.WindowParams.width)
                {
                    // A wider map may move left until its right edge meets the viewport: map 1500,
                    // viewport 900 gives the range [-600, 15]. A narrower map stays at 15.
                    float lowerSideEdge = Mathf.Min(LEFT_OFFSET, -(_mapContainer.RenderWindow.WindowParams.width - _mainContainer.RenderWindow.WindowParams.width));
                    _mapContainer.RenderWindow.WindowParams.x = Mathf.Clamp(_mapContainer.RenderWindow.WindowParams.x, lowerSideEdge, LEFT_OFFSET);
                }
                else
                {
                    _mapContainer.RenderWindow.WindowParams.x = LEFT_OFFSET;
                }

                // The same clamp vertically, with 60 units of margin: map 410 + 60 = 470 against
                // viewport 400 gives the range [-70, 30].
                if ((_mapContainer.RenderWindow.WindowParams.height + 60f) > _mainContainer.RenderWindow.WindowParams.height)
                {
                    float lowerTopdgeEdge = Mathf.Min(TOP_OFFSET, -((_mapContainer.RenderWindow.WindowParams.height + 60f) - _mainContainer.RenderWindow.WindowParams.height));
                    _mapContainer.RenderWindow.WindowParams.y = Mathf.Clamp(_mapContainer.RenderWindow.WindowParams.y, lowerTopdgeEdge, TOP_OFFSET);
                }
                else
                {
                    _mapContainer.RenderWindow.WindowParams.y = TOP_OFFSET;
                }
            }

            if (_draggingOnMap && !Input.GetMouseButton((int) UIMouseEventsHandler.MouseButtons.Left))
            {
                _draggingOnMap = false;

                // Only a move of more than 5 units counts: the tutorial highlight is hidden during
                // a tutorial, and the "DraggingOnMap" context is raised.
                if (Vector2.Distance(_mapContainer.GetPosition(), _dragStartPos) > 5)
                {
                    if (TutorialData.IsTutorialInProgress())
                    {
                        _questLineHighlight.SetTutorialGlow(false, TutorialData.GLOW_SPEED, true);
                        _questLineHighlight.SetDisplay(false);
                    }

                    TutorialContextChange("DraggingOnMap");
                }
            }
        }
    }

    /// <summary>
    /// Handles only the "QuestLineHighlight" setting, by showing the highlight with a glow; returns
    /// false for any other setting.
    /// </summary>
    public override bool TutorialEntrySetting(string setting, string context)
    {
        if (setting == "QuestLineHighlight")
        {
            _questLineHighlight.SetDisplay(true);
            _questLineHighlight.SetTutorialGlow(true, TutorialData.GLOW_SPEED, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each value is the index of its texture in QuestLineElements, so the order must match that
    /// array.
    /// </summary>
    public enum QuestLineElement
    {
        Split_Straight,          //  0
        Split_Next,              //  1
        Node,                    //  2
        Node_Bar,                //  3
        Node_Check,              //  4
        Node_Bar_Grey,           //  5
        Node_Bar_Next,           //  6
        Node_Active_Quest,       //  7
        Node_Grey,               //  8
        Node_InJournal_Quest,    //  9
        Node_ToBeValidated_Quest,// 10
        Node_Available,          // 11
        INSP_Node_Complete,      // 12
        INSP_Node_Grey,          // 13
        INSP_Node,               // 14
    }
	
    /// <summary>
    /// State of one map row, used by GetAvailableDepth and AddMainQuestLine to pack side sections.
    /// On row 0, QuestLineId and FirstNodePosIndex describe the last placed main line.
    /// </summary>
    public class GraphInfos
    {
        public int QuestLineId = 0;
		
        public int FirstNodePosIndex = 0;
        public int MaxDepth = 0;
        public bool InProgress = false;
        public bool CurrentMainQuestLineAssigned = false;
        public bool DirectQuestLinked = false;
        public int Lenght = 0;

        /// <summary>
        /// Leaves QuestLineId and FirstNodePosIndex untouched, so row 0 keeps accumulating leftward
        /// and other rows remember where their earlier occupants start.
        /// </summary>
        public void ResetInfos()
        {
            CurrentMainQuestLineAssigned = false;
            DirectQuestLinked = false;
            Lenght = 0;
            MaxDepth = 0;
            InProgress = false;
        }
    }
}

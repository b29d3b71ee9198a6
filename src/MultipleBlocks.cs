/*
 * Groups neighboring grid blocks into larger rectangles so that one block stands in for several,
 * and builds Unity box colliders from rectangles. UpdateBlockGrouping turns a hex neighbor code
 * into a four-letter T/F code. It then sends the blocks either through flood-fill clustering, for
 * fully surrounded blocks, or through row or column runs, and covers each cluster with the sizes
 * of the grouping list, taken in list order. Each covered block gets the index of the size used:
 * the first block of each piece keeps SkipBecauseNeighborGrouping false and the rest set it true.
 * The block lists passed in are consumed as clusters are removed, while InstantiateColliders
 * separately turns rectangles into child GameObjects under a parent made by SetParentObjects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MultipleBlocks
{
    /// <summary>
    /// Keyed by the single-character hex strings "0" to "F" created in Reset, each starting with an
    /// empty list.
    /// </summary>
    private Dictionary<string, List<ScenePosition>> _blocksByNeighborHexType;
    /// <summary>
    /// Reset sets this to null, so the BlocksOnePlaneOneLoadUnit property can return null.
    /// </summary>
    private List<ObjectInfo> _blocksOnePlaneOneLoadUnit;


    /// <summary>
    /// Layer indices: InstantiateColliders puts LayerCollider on solid collider objects and Water
    /// on water colliders and their trigger objects; these are mutable statics, so changing one
    /// affects every later call.
    /// </summary>
    public static int LayerGrapplingHook = 11;
    public static int LayerCollider = 18;
    public static int Water = 4;

    /// <summary>
    /// Four T/F letters give 2^4 = 16 codes, which is why Reset creates keys for 0 through 15.
    /// </summary>
    private int _numberBlockTypes = 16;
    public int NumberBlockTypes { get { return _numberBlockTypes; } }

    public Dictionary<string, List<ScenePosition>> BlocksByNeighborHexCode { get { return _blocksByNeighborHexType; } }
    public List<ObjectInfo> BlocksOnePlaneOneLoadUnit { get { return _blocksOnePlaneOneLoadUnit; } }

    public MultipleBlocks()
    {
        Reset();
    }

    private void Reset()
    {
        _blocksByNeighborHexType = new Dictionary<string, List<ScenePosition>>();
        // ToString("X") gives uppercase hex without padding, e.g. 11 becomes "B", so keys are
        // single characters matching the keys of MultipleBlocksGroupingTypes.
        for (int i = 0; i < _numberBlockTypes; i++)
        {
            string iKey = i.ToString("X"); // hexadecimal code
            _blocksByNeighborHexType.Add(iKey, new List<ScenePosition>());
        }
        _blocksOnePlaneOneLoadUnit = null;
    }

    /// <summary>
    /// Matches by X and Y only, returning at the first hit; an empty list gives false.
    /// </summary>
    private static bool Contains(List<ScenePosition> objs, int posX, int posY)
    {
        foreach (ScenePosition obj in objs)
        {
            if (obj.X == posX && obj.Y == posY)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Flood fill that returns the connected group containing blocks[0] under the given neighbor
    /// test. Each pass looks for one block not yet in the cluster that touches any member, adds it
    /// and restarts the scan, so the loop ends only after a full pass adds nothing; the work grows
    /// roughly with the cube of the block count. The input list is not changed.
    /// </summary>
    private static List<ObjectInfo> FindCluster(List<ObjectInfo> blocks, ScenePosition.NeighborType neighborType)
    {
        List<ObjectInfo> cluster = new List<ObjectInfo>();
        if (blocks.Count == 0)
            return cluster;
        cluster.Add(blocks[0]); // start with this one

        bool somethingAdded = false;
        do
        {
            // look for blocks that could  be added to the cluster
            somethingAdded = false;
            foreach (ObjectInfo block in blocks)
            {
                if (cluster.Contains(block))
                    continue;

                foreach (ObjectInfo blockInCluster in cluster)
                {
                    if (ScenePosition.AreNeighbors(block.PositionInGrid, blockInCluster.PositionInGrid, neighborType))
                    {
                        somethingAdded = true;
                        cluster.Add(block);
                        break;
                    }
                }
                if (somethingAdded)
                    break; // the list of block has to be restarted to the beginning
            }
        } while (somethingAdded);
        return cluster;
    }

    /// <summary>
    /// True only when every cell of the blockSizeX by blockSizeY rectangle whose lowest X and Y
    /// cell is position appears in blocks; e.g. size 2x2 at (3,5) needs (3,5), (4,5), (3,6) and
    /// (4,6). The loops keep going after a miss, so every call does sizeX*sizeY lookups.
    /// </summary>
    public static bool CouldInstantiateInternalBlockOfSpecifiedSizeAtCurrentPosition(int blockSizeX, int blockSizeY, ScenePosition position, List<ScenePosition> blocks)
    {
        bool allPositionsFound = true;
        for (int ix = 0; ix < blockSizeX; ix++)
        {
            for (int iy = 0; iy < blockSizeY; iy++)
            {
                if (!blocks.Contains(new ScenePosition(position.X + ix, position.Y + iy)))
                    allPositionsFound = false;
            }
        }
        return allPositionsFound;
    }

    /// <summary>
    /// Chooses the clustering mode from the T/F form of hexCode: "F" (TTTT) uses 2D clusters, "B"
    /// (TFTT) vertical runs, "7" (FTTT) horizontal runs, and any unlisted code leaves blocks
    /// untouched. hexCode must parse as hex or ConvertToFFFFcode throws. When a case matches,
    /// blocks ends up empty, so pass a copy if the caller still needs it.
    /// </summary>
    public static void UpdateBlockGrouping(string hexCode, List<ObjectInfo> blocks, List<MultipleBlocksGroupingTypes.GroupingInfo> grouping)
    {
        string checkedHexCode = MultipleBlocksGroupingTypes.ConvertToFFFFcode(hexCode);
        switch (checkedHexCode)
        {
            case "TTTT":
                RecursiveCalculateInternalClusters(blocks, grouping);
                break;

            case "TTTF":
            case "TFTT":
            case "TFTF":
                RecursiveCalculateClusters(blocks, grouping, ScenePosition.NeighborType.Vertical);
                break;

            case "FTTT":
            case "TTFT":
            case "FFTF":
            case "TFFF":
            case "FTFT":
                RecursiveCalculateClusters(blocks, grouping, ScenePosition.NeighborType.Horizontal);
                break;
        }
    }

    /// <summary>
    /// Peels off one run containing blocks[0], removes its blocks from the list, covers the run,
    /// then recurses on the rest; recursion depth equals the number of runs and stops once blocks
    /// is empty.
    /// </summary>
    private static void RecursiveCalculateClusters(List<ObjectInfo> blocks, List<MultipleBlocksGroupingTypes.GroupingInfo> grouping, ScenePosition.NeighborType neighborType)
    {
        // linear cluster
        if (blocks.Count == 0)
            return;
        List<ObjectInfo> cluster = FindLinearCluster(blocks, neighborType);
        foreach (ObjectInfo block in cluster)
        {
            blocks.Remove(block);
        }
        CalculateLinearCluster(cluster, grouping, neighborType);
        RecursiveCalculateClusters(blocks, grouping, neighborType);
    }

    /// <summary>
    /// Same peel-and-recurse scheme, but each cluster is a flood-fill group connected horizontally
    /// and vertically and is covered with 2D rectangles.
    /// </summary>
    private static void RecursiveCalculateInternalClusters(List<ObjectInfo> blocks, List<MultipleBlocksGroupingTypes.GroupingInfo> grouping)
    {
        if (blocks.Count == 0)
            return;
        List<ObjectInfo> cluster = FindCluster(blocks, ScenePosition.NeighborType.HorizontalAndVertical);
        foreach (ObjectInfo block in cluster)
        {
            blocks.Remove(block);
        }
        CalculateInternalCluster(cluster, grouping);
        RecursiveCalculateInternalClusters(blocks, grouping);
    }

    /// <summary>
    /// Returns the unbroken run in blocks[0]'s row (Horizontal: same Y, keyed by X) or column
    /// (Vertical: same X, keyed by Y). Example, horizontal: row blocks at X 3, 2, 5, 4, 9 with
    /// blocks[0] at X 3 grow as 3, then 2, then 4, then 5; 9 is never adjacent and stays for a
    /// later call. The result is in growth order, not sorted.
    /// </summary>
    private static List<ObjectInfo> FindLinearCluster(List<ObjectInfo> blocks, ScenePosition.NeighborType neighborType)
    {
        List<ObjectInfo> cluster = new List<ObjectInfo>();
        if (blocks.Count == 0)
            return cluster;

        // Any other neighbor type is only logged; the else branch below then treats it like
        // Vertical.
        if (neighborType != ScenePosition.NeighborType.Horizontal && neighborType != ScenePosition.NeighborType.Vertical)
            GameFlow.LogError("MultipleBlocks.FindLinearCluster is desinged ONLY for horizontal or vertical neighbors");
        int startX = blocks[0].PositionInGrid.X;
        int startY = blocks[0].PositionInGrid.Y;
        // find all objects with the same Y (or X)
        Dictionary<int, ObjectInfo> objsWithSameY = new Dictionary<int, ObjectInfo>();
        List<int> concernedSearchedX = new List<int>();
        foreach (ObjectInfo block in blocks)
        {
            if (neighborType == ScenePosition.NeighborType.Horizontal)
            {
                if (block.PositionInGrid.Y == startY)
                {
                    objsWithSameY[block.PositionInGrid.X] = block;
                    concernedSearchedX.Add(block.PositionInGrid.X); //list of start numbers, if the list is not continuous
                }
            }
            else
            {
                if (block.PositionInGrid.X == startX)
                {
                    objsWithSameY[block.PositionInGrid.Y] = block;
                    concernedSearchedX.Add(block.PositionInGrid.Y); //list of start numbers, if the list is not continuous
                }
            }
        }

        List<int> clusterX = new List<int>();
        clusterX.Add(concernedSearchedX[0]); // start with this one
        concernedSearchedX.Remove(clusterX[0]); // do not consider it anymore
        bool somethingAdded = false;
        do
        {
            // look for blocks that could  be added to the cluster
            somethingAdded = false;
            foreach (int x in concernedSearchedX)
            {
                if (clusterX.Contains(x))
                    continue;

                foreach (int xInCluster in clusterX)
                {
                    if (xInCluster - x == 1 || xInCluster - x == -1) // consecutive
                    {
                        somethingAdded = true;
                        clusterX.Add(x);
                        break;
                    }
                }
                if (somethingAdded)
                    break; // the list of block has to be restarted to the beginning
            }
        } while (somethingAdded);

        foreach (int x in clusterX)
        {
            cluster.Add(objsWithSameY[x]);
        }
        return cluster;
    }

    /// <summary>
    /// Covers one contiguous run greedily: for each grouping entry in list order, it lays as many
    /// whole segments of its length (GroupingX for horizontal, GroupingY for vertical) as fit from
    /// the low end, then moves start past them. Example: horizontal run X 10..15 with lengths 4, 3,
    /// 2, 1. Length 4 fits once (10-13) and leaves 2 cells, 3 fits zero times, 2 fits once (14-15),
    /// and start 16 passes end 15, ending the loop. Cells left when no length-1 entry exists keep
    /// their earlier grouping values.
    /// </summary>
    private static void CalculateLinearCluster(List<ObjectInfo> blocks, List<MultipleBlocksGroupingTypes.GroupingInfo> grouping, ScenePosition.NeighborType neighborType)
    {
        if (blocks.Count == 0)
            return;
        int start = neighborType == ScenePosition.NeighborType.Horizontal ? blocks[0].PositionInGrid.X : blocks[0].PositionInGrid.Y;
        int end = start;

        // Keyed by position along the axis; lookups such as start + k * groupingCount rely on the
        // run having no gaps, which FindLinearCluster ensures.
        Dictionary<int, ObjectInfo> sortedBlocks = new Dictionary<int, ObjectInfo>();
        foreach (ObjectInfo block in blocks)
        {
            int pos = neighborType == ScenePosition.NeighborType.Horizontal ? block.PositionInGrid.X : block.PositionInGrid.Y;
            sortedBlocks[pos] = block;
            if (pos < start) start = pos;
            if (pos > end) end = pos;
        }

        for (int i = 0; i < grouping.Count && start <= end; i++)
        {
            MultipleBlocksGroupingTypes.GroupingInfo groupingInfo = grouping[i];
            int groupingCount = groupingInfo.GroupingCount(neighborType == ScenePosition.NeighborType.Horizontal);
            // A zero length, as in a default GroupingInfo, would otherwise divide by zero below.
            if (groupingCount == 0)
                continue;
            int count = (end - start + 1) / groupingCount;
            for (int k = 0; k < count; k++)
            {
                // The first block of each segment carries it and is not skipped; the others point
                // to the same entry index i but are skipped.
                sortedBlocks[start + k * groupingCount].NeighborGroupingIndex = i;
                sortedBlocks[start + k * groupingCount].SkipBecauseNeighborGrouping = false;
                for (int o = 1; o < groupingCount; o++)
                {
                    sortedBlocks[start + k * groupingCount + o].NeighborGroupingIndex = i;
                    sortedBlocks[start + k * groupingCount + o].SkipBecauseNeighborGrouping = true;
                }
            }
            start = start + count * groupingCount;
        }
    }

    /// <summary>
    /// For each entry in list order, places rectangles of that size until none fits, so earlier
    /// sizes claim cells first and later ones fill what remains; blocks shrinks with every
    /// placement.
    /// </summary>
    private static void CalculateInternalCluster(List<ObjectInfo> blocks, List<MultipleBlocksGroupingTypes.GroupingInfo> grouping)
    {
        if (blocks.Count == 0)
            return;
        for (int i = 0; i < grouping.Count; i++)
        {
            MultipleBlocksGroupingTypes.GroupingInfo grouped = grouping[i];
            bool foundOne = false;
            do
            {
                foundOne = TryInstantiateInternalBlockOfSpecifiedSizeAtDifferentPositions(i, grouped, blocks);
            } while (foundOne);
        }
    }

    /// <summary>
    /// Finds the first position in the scan order below where a full GroupingX by GroupingY
    /// rectangle of remaining blocks fits, marks it, removes its cells from blocks and returns
    /// true. It returns false when nothing fits or blocks is empty.
    /// </summary>
    private static bool TryInstantiateInternalBlockOfSpecifiedSizeAtDifferentPositions(int groupingIndex, MultipleBlocksGroupingTypes.GroupingInfo groupingInfo, List<ObjectInfo> blocks)
    {
        if (blocks.Count == 0)
            return false;

        int blockSizeX = groupingInfo.GroupingX;
        int blockSizeY = groupingInfo.GroupingY;

        Dictionary<ScenePosition, ObjectInfo> sortedBlocks = new Dictionary<ScenePosition, ObjectInfo>();
        List<ScenePosition> positions = new List<ScenePosition>();

        Rectangle searchRectangle;
        searchRectangle.minX = blocks[0].PositionInGrid.X;
        searchRectangle.maxX = blocks[0].PositionInGrid.X;
        searchRectangle.minY = blocks[0].PositionInGrid.Y;
        searchRectangle.maxY = blocks[0].PositionInGrid.Y;

        foreach (ObjectInfo block in blocks)
        {
            // enclosing rectangle for the block disposition
            if (block.PositionInGrid.X < searchRectangle.minX)
                searchRectangle.minX = block.PositionInGrid.X;
            if (block.PositionInGrid.X > searchRectangle.maxX)
                searchRectangle.maxX = block.PositionInGrid.X;
            if (block.PositionInGrid.Y < searchRectangle.minY)
                searchRectangle.minY = block.PositionInGrid.Y;
            if (block.PositionInGrid.Y > searchRectangle.maxY)
                searchRectangle.maxY = block.PositionInGrid.Y;

            sortedBlocks[block.PositionInGrid] = block;
            positions.Add(block.PositionInGrid);
        }

        // the search square has to be smaller
        searchRectangle.maxX -= (blockSizeX - 1);
        searchRectangle.maxY -= (blockSizeY - 1);
        if (searchRectangle.maxX < searchRectangle.minX)
            searchRectangle.maxX = searchRectangle.minX;
        if (searchRectangle.maxY < searchRectangle.minY)
            searchRectangle.maxY = searchRectangle.minY;

        ScenePosition searchedPosition = new ScenePosition(searchRectangle.minX, searchRectangle.minY);

        bool found = false;
        while (true)
        {
            found = CouldInstantiateInternalBlockOfSpecifiedSizeAtCurrentPosition(blockSizeX, blockSizeY, searchedPosition, positions);
            if (found)
            {
                // The lowest X and Y cell carries the rectangle; the nested loop removes every
                // cell, including it, from blocks and flags the others as skipped.
                sortedBlocks[searchedPosition].NeighborGroupingIndex = groupingIndex;
                sortedBlocks[searchedPosition].SkipBecauseNeighborGrouping = false;
                for (int ix = 0; ix < groupingInfo.GroupingX; ix++)
                {
                    for (int iy = 0; iy < groupingInfo.GroupingY; iy++)
                    {
                        ScenePosition blockPosition = new ScenePosition(searchedPosition.X + ix, searchedPosition.Y + iy);
                        blocks.Remove(sortedBlocks[blockPosition]);
                        if (ix == 0 && iy == 0)
                            continue;
                        sortedBlocks[blockPosition].NeighborGroupingIndex = groupingIndex;
                        sortedBlocks[blockPosition].SkipBecauseNeighborGrouping = true;
                    }
                }
                return true; // found one            
            }
            else // unfortunatelly test failed => search for another place
            {
                // Positions are scanned along anti-diagonals from the bottom-left: each step moves
                // up-left, and on reaching the left column or top row the scan jumps to the next
                // diagonal. For a 3x3 area from (0,0) the order is (0,0), (1,0), (0,1), (2,0),
                // (1,1), (0,2), (2,1), (1,2), (2,2), and the search stops after (2,2).
                if (searchedPosition.X == searchRectangle.maxX && searchedPosition.Y == searchRectangle.maxY)
                    break;
                //search until the end columns of the rectagle first for one full line then for another one
                // the startPosition is always down left >>>>
                // if came to the right end or top line, continue with the nexxt line on the left
                if (searchedPosition.X == searchRectangle.minX || searchedPosition.Y == searchRectangle.maxY)
                {
                    // lineLength is how far the current diagonal has climbed; moving X right by
                    // lineLength+1 and Y back to the bottom starts the next diagonal. An overshoot
                    // past maxX is moved into Y: from (1,2) in a 0..2 area X becomes 4, so it is
                    // set to 2 with Y = 0 + 2.
                    int lineLength = searchedPosition.Y - searchRectangle.minY;
                    searchedPosition.X = searchedPosition.X + lineLength + 1;
                    searchedPosition.Y = searchRectangle.minY;
                    if (searchedPosition.X > searchRectangle.maxX)
                    {
                        int diff = searchedPosition.X - searchRectangle.maxX;
                        searchedPosition.X = searchRectangle.maxX;
                        searchedPosition.Y = searchRectangle.minY + diff;
                    }
                }
                else
                {
                    // Within a diagonal, step one cell up and one left.
                    searchedPosition.Y++;
                    searchedPosition.X--;
                }
            }
        }
        return found;
    }

    /// <summary>
    /// Inclusive grid bounds used by the rectangle search.
    /// </summary>
    public struct Rectangle
    {
        public int minX, minY, maxX, maxY;
    }

    /// <summary>
    /// A new GameObject starts at the world origin, so TransformPoint of its position places it at
    /// the plane's world position before it becomes the plane's child.
    /// </summary>
    public static GameObject SetParentObjects(GameObject parentGOPlane, string baseName, string suffixColliderOrDrawing)
    {
        GameObject parentGO = new GameObject(baseName + suffixColliderOrDrawing);
        parentGO.transform.position = parentGOPlane.transform.TransformPoint(parentGO.transform.position);
        parentGO.transform.parent = parentGOPlane.transform;
        return parentGO;
    }

    /// <summary>
    /// Creates one child GameObject with a BoxCollider per entry in colliders, named prefab.Name +
    /// "_collider" + n with n counting from 1; nothing is created when parentGO is null. When
    /// goColliders is given, each object is deactivated and appended to it, otherwise it stays
    /// active.
    /// </summary>
    public static void InstantiateColliders(List<Collider2D> colliders, PrefabInfo prefab, GameObject parentGO, List<GameObject> goColliders)
    {
        if (parentGO == null)
            return;
        float zDepth = 0.0f;
        int n = 1;
        foreach (Collider2D collider in colliders)
        // first create colliders
        {
            Rect rect = collider.SurroundingRectangle;

            // The object sits at the rectangle's low corner in parentGO's local space and the box
            // center is half the size, so the box spans the rectangle. Starting at z -0.5 with
            // depth 1 and center z 0.5 gives a local z range of -0.5 to 0.5.
            Vector3 pos = new Vector3(rect.xMin, rect.yMin, zDepth - 0.5f);
            Vector3 sizeMultiplyX = new Vector3(rect.width, rect.height, 1);
            GameObject objCollider = new GameObject(prefab.Name + "_collider" + n.ToString());
            ++n;
            if (objCollider != null)
            {
                BoxCollider boxCollider = (BoxCollider)objCollider.AddComponent(typeof(BoxCollider));
                // Non-solid prefabs get a trigger box on the Water layer, an UnderwaterDetector
                // and a second trigger object.
                if (prefab.SolidObject == false) // water
                {
                    objCollider.transform.parent = parentGO.transform;
                    objCollider.AddComponent(typeof(UnderwaterDetector));

                    // n has already been advanced, so the first collider's companion carries the
                    // number 2.
                    GameObject objColliderFX = new GameObject("WaterCubeColliderFX" + n.ToString());
                    if (objColliderFX != null)
                    {
                        BoxCollider boxColliderFX = (BoxCollider)objColliderFX.AddComponent(typeof(BoxCollider));
                        objColliderFX.transform.parent = parentGO.transform;

                        pos = parentGO.transform.TransformPoint(pos);
                        objCollider.transform.position = pos;
                        objColliderFX.transform.position = pos;
                        objColliderFX.layer = MultipleBlocks.Water;
                        objCollider.layer = MultipleBlocks.Water;

                        if (boxColliderFX != null)
                        {
                            boxColliderFX.isTrigger = true;
                            // A slab 0.2 high centered 0.1 above the box top, covering local y
                            // from the rectangle height to height + 0.2, with the same width and
                            // depth.
                            boxColliderFX.center = new Vector3(sizeMultiplyX.x * 0.5f, sizeMultiplyX.y + 0.1f, sizeMultiplyX.z * 0.5f);
                            boxColliderFX.size = new Vector3(sizeMultiplyX.x, 0.2f, 1);
                        }
                    }
                }
                else
                {
                    objCollider.transform.parent = parentGO.transform;
                    pos = parentGO.transform.TransformPoint(pos);
                    objCollider.transform.position = pos;
                    objCollider.layer = MultipleBlocks.LayerCollider;
                    // The match ignores case; Unity throws when assigning a tag not defined in the
                    // project, so "Ice" must exist in the tag list.
                    if (prefab.Name.ToLower().Contains("icecubes"))
                    {
                        objCollider.tag = "Ice";
                    }
                }
                if (boxCollider != null)
                {
                    // isTrigger follows SolidObject: solid prefabs block movement, non-solid ones
                    // only report overlaps.
                    boxCollider.isTrigger = !prefab.SolidObject;
                    boxCollider.center = sizeMultiplyX * 0.5f;
                    boxCollider.size = sizeMultiplyX;
                }
                if (goColliders != null)
                {
                    // Collected objects start inactive and take part in physics only after
                    // something activates them.
                    objCollider.active = false;
                    goColliders.Add(objCollider);
                }
            }
        }
    }
}

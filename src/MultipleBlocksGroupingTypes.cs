/*
 * Builds an ordered list of rectangle sizes for every GroupingTypes value and each of the 16 hex
 * neighbor codes, which MultipleBlocks uses to merge blocks, and converts codes to four-letter T/F
 * strings. The constructor fills MultipleBlocksGrouping once by calling DefineListGrouping for
 * each pair. Each style method adds sizes for the T/F code, and DefineListGrouping appends 1x1
 * last so covering can finish. Consumers read each list in order, so earlier entries claim cells
 * first, and GetBlockCodes joins the T/F code with each entry's suffix into names such as
 * "TTTT_4x4".
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MultipleBlocksGroupingTypes
{

    /// <summary>
    /// Indexed first by grouping style, then by hex key "0" to "F"; the constructor fills it for
    /// every enum value.
    /// </summary>
    public Dictionary<GroupingTypes, Dictionary<string, List<GroupingInfo>>> MultipleBlocksGrouping;

    /// <summary>
    /// One rectangle size in blocks (X by Y) plus a name suffix; a default value has sizes 0 and a
    /// null suffix.
    /// </summary>
    public struct GroupingInfo
    {
        public GroupingInfo(int groupingX, int groupingY, string prefabSuffix)
        {
            // Invalid sizes are only logged; the values are stored anyway, and this overload keeps
            // the given suffix verbatim.
            if (groupingX <= 0 || groupingY <= 0)
                GameFlow.LogError("GroupingInfo: parameters have to be >= 1 ");
            _groupingX = groupingX;
            _groupingY = groupingY;
            _prefabSuffix = prefabSuffix;
        }
        public GroupingInfo(int groupingX, int groupingY)
        {
            if (groupingX <= 0 || groupingY <= 0)
                GameFlow.LogError("GroupingInfo: parameters have to be >= 1 ");
            _groupingX = groupingX;
            _groupingY = groupingY;
            // 1x1 gets an empty suffix and any other size gets "_XxY", e.g. 2 by 4 gives "_2x4".
            if (_groupingX == 1 && _groupingY == 1)
                _prefabSuffix = string.Empty;
            else
                _prefabSuffix = "_" + _groupingX.ToString() + "x" + _groupingY.ToString();
        }
        /// <summary>
        /// Takes the size from pos.X and pos.Y with the same check and suffix rule as the two-int
        /// constructor.
        /// </summary>
        public GroupingInfo(ScenePosition pos)
        {
            if (pos.X <= 0 || pos.Y <= 0)
                GameFlow.LogError("GroupingInfo: parameters have to be >= 1 ");
            _groupingX = pos.X;
            _groupingY = pos.Y;
            if (_groupingX == 1 && _groupingY == 1)
                _prefabSuffix = string.Empty;
            else
                _prefabSuffix = "_" + _groupingX.ToString() + "x" + _groupingY.ToString();
        }



        private int _groupingX;
        private int _groupingY;
        private string _prefabSuffix;

        public int GroupingX { get { return _groupingX; } }
        public int GroupingY { get { return _groupingY; } }
        /// <summary>
        /// Length of this size along a run: X for horizontal runs, Y for vertical ones.
        /// </summary>
        public int GroupingCount(bool horizontal) { return horizontal ? _groupingX : _groupingY; }

        public string PrefabSuffix { get { return _prefabSuffix; } }
    }

    private int _numberBlockTypes = 16;
    public int NumberBlockTypes { get { return _numberBlockTypes; } }

    /// <summary>
    /// GroupingOUT_DIce shares GroupingOUT_D's tables, and NoGrouping yields only 1x1.
    /// </summary>
    public enum GroupingTypes
    {
        NoGrouping = 0,
        GroupingUpTo4x4 = 1,
        GroupingA = 2,
        GroupingSHD_C = 3,
        GroupingSHD_E = 4,
        GroupingOUT_D = 5,
        GroupingOUT_DIce = 6
    }

    public MultipleBlocksGroupingTypes()
    {
        MultipleBlocksGrouping = new Dictionary<GroupingTypes, Dictionary<string, List<GroupingInfo>>>();
        // Creates 7 x 16 lists, one per enum value and hex key.
        foreach (GroupingTypes groupingType in Enum.GetValues(typeof(GroupingTypes)))
        {
            {
                MultipleBlocksGrouping[groupingType] = new Dictionary<string, List<GroupingInfo>>();
                for (int i = 0; i < _numberBlockTypes; i++)
                {
                    string key = i.ToString("X");
                    MultipleBlocksGrouping[groupingType][key] = DefineListGrouping(groupingType, i);
                }
            }
        }
    }

    /// <summary>
    /// Converts iType to its T/F code and lets the style add its sizes, then appends 1x1 for every
    /// style and code, so each list is non-empty and ends with 1x1.
    /// </summary>
    private List<GroupingInfo> DefineListGrouping(GroupingTypes groupingType, int iType)
    {
        List<GroupingInfo> grouping = new List<GroupingInfo>();
        string checkedHexCode = ConvertToFFFFcode(iType);
        switch (groupingType)
        {
            case GroupingTypes.GroupingUpTo4x4:
                Grouping55blocks_up4x4(checkedHexCode, grouping);
                break;
            
            case GroupingTypes.GroupingA:
                GroupingA(checkedHexCode, grouping);
                break;

            case GroupingTypes.GroupingSHD_C:
                GroupingSHD_C(checkedHexCode, grouping);
                break;

            case GroupingTypes.GroupingOUT_D:
            case GroupingTypes.GroupingOUT_DIce:
                GroupingOUT_D(checkedHexCode, grouping);
                break;

            case GroupingTypes.GroupingSHD_E:
                GroupingSHD_E(checkedHexCode, grouping);
                break;

            case GroupingTypes.NoGrouping:
			default:
                break;
        }
        grouping.Add(new GroupingInfo(1, 1));
        return grouping;
    }

    /// <summary>
    /// Matches only these nine uppercase single-character strings, as ToString("X") produces; e.g.
    /// "C" is TTFF and "9" is TFFT, while "c" or "0C" return false.
    /// </summary>
    public static bool IsCorner(string hexCode)
    {
        return (hexCode == "0" || hexCode == "1" || hexCode == "2" || hexCode == "3" || hexCode == "4" || hexCode == "6"
                || hexCode == "8" || hexCode == "9" || hexCode == "C");
    }

    /// <summary>
    /// For "TTTT" the list is every size up to 4x4 by decreasing X+Y; runs get lengths 4, 3 and 2
    /// along their axis.
    /// </summary>
    private static void Grouping55blocks_up4x4(string letterCode, List<GroupingInfo> grouping)
    {
        switch (letterCode)
        {
            case "TTTT":
                List<ScenePosition> positions = BlocksOrderingByDecreasingSize(4, 4);
                // Count - 1 drops the trailing (1,1), which DefineListGrouping appends anyway.
                for (int i = 0; i < positions.Count - 1; i++)
                {
                    grouping.Add(new GroupingInfo(positions[i]));
                }
                break;

            case "TTTF":
            case "TFTT":
            case "TFTF":
                grouping.Add(new GroupingInfo(1, 4));
                grouping.Add(new GroupingInfo(1, 3));
                grouping.Add(new GroupingInfo(1, 2));
                break;

            case "FTTT":
            case "TTFT":
            case "FTFT":
                grouping.Add(new GroupingInfo(4, 1));
                grouping.Add(new GroupingInfo(3, 1));
                grouping.Add(new GroupingInfo(2, 1));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Full interior gets 4x4 then 2x2, TTTF/TFTT get vertical 8 and 4, and FTTT/TTFT horizontal 8
    /// and 4; other codes end up with only 1x1.
    /// </summary>
    private static void GroupingA(string letterCode, List<GroupingInfo> grouping)
    {
        switch (letterCode)
        {
            case "TTTT":
                grouping.Add(new GroupingInfo(4, 4));
                grouping.Add(new GroupingInfo(2, 2));
                break;

            case "TTTF":
            case "TFTT":
                grouping.Add(new GroupingInfo(1, 8));
                grouping.Add(new GroupingInfo(1, 4));
                break;

            case "TFTF":
                break;

            case "FTTT":
            case "TTFT":
                grouping.Add(new GroupingInfo(8, 1));
                grouping.Add(new GroupingInfo(4, 1));
                break;

            case "FTFT":
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Only FTTT and TTFT get sizes here; every other code ends up with only 1x1.
    /// </summary>
    private static void GroupingSHD_C(string letterCode, List<GroupingInfo> grouping)
    {
        switch (letterCode)
        {
            case "TTTT":
                break;

            case "TTTF":
            case "TFTT":
            case "TFTF":
                break;

            case "FTTT":
            case "TTFT":
                grouping.Add(new GroupingInfo(3, 1));
                grouping.Add(new GroupingInfo(4, 1));
                grouping.Add(new GroupingInfo(5, 1));
                break;

            case "FTFT":
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// goto case shares tails: TTTF/TFTT get 1x8, 1x4, 1x2 and TFTF gets 1x4, 1x2; FTTT/TTFT and
    /// FTFT mirror this with horizontal strips.
    /// </summary>
    private static void GroupingOUT_D(string letterCode, List<GroupingInfo> grouping)
    {
        switch (letterCode)
        {
            // Rectangles from 4x4 down to 2x2 come before single-row and single-column strips, so
            // the internal search places them first.
            case "TTTT":
                grouping.Add(new GroupingInfo(4, 4));
                grouping.Add(new GroupingInfo(4, 2));
                grouping.Add(new GroupingInfo(2, 4));
                grouping.Add(new GroupingInfo(2, 2));
                grouping.Add(new GroupingInfo(8, 1));
                grouping.Add(new GroupingInfo(4, 1));
                grouping.Add(new GroupingInfo(2, 1));
                grouping.Add(new GroupingInfo(1, 8));
                grouping.Add(new GroupingInfo(1, 4));
                grouping.Add(new GroupingInfo(1, 2));
                break;

            case "TTTF":
            case "TFTT":
                grouping.Add(new GroupingInfo(1, 8));
                goto case "TFTF";

            case "TFTF":
                grouping.Add(new GroupingInfo(1, 4));
                grouping.Add(new GroupingInfo(1, 2));
                break;

            case "FTTT":
            case "TTFT":
                grouping.Add(new GroupingInfo(8, 1));
                goto case "FTFT";

            case "FTFT":
                grouping.Add(new GroupingInfo(4, 1));
                grouping.Add(new GroupingInfo(2, 1));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Same vertical and horizontal code split as the up-to-4x4 style, but with strips of 4 and 2
    /// only.
    /// </summary>
    private static void GroupingSHD_E(string letterCode, List<GroupingInfo> grouping)
    {
        switch (letterCode)
        {
            case "TTTT":
                grouping.Add(new GroupingInfo(4, 4));
                grouping.Add(new GroupingInfo(4, 1));
                grouping.Add(new GroupingInfo(2, 2));
                grouping.Add(new GroupingInfo(2, 1));
                grouping.Add(new GroupingInfo(1, 4));
                grouping.Add(new GroupingInfo(1, 2));
                break;

            case "TTTF":
            case "TFTT":
            case "TFTF":
                grouping.Add(new GroupingInfo(1, 4));
                grouping.Add(new GroupingInfo(1, 2));
                break;

            case "FTTT":
            case "TTFT":
            case "FTFT":
                grouping.Add(new GroupingInfo(4, 1));
                grouping.Add(new GroupingInfo(2, 1));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Writes bits 8, 4, 2 and 1 of the value, highest first, as T when set and F when clear; e.g.
    /// 6 gives "FTTF" and 11 gives "TFTT". Only the low four bits are read, so 18 gives "FFTF".
    /// </summary>
    public static string ConvertToFFFFcode(int decimalNumber)
    {
        uint pow = 16;
        string retVal = string.Empty;
        for (uint testBit = (pow >> 1); testBit > 0; testBit = (testBit >> 1))
        {
            retVal += Convert.ToBoolean(testBit & decimalNumber) ? "T" : "F";
        }
        return retVal;
    }

    public static string ConvertToFFFFcode(string hexValue)
    {
        // Throws FormatException for text that is not hexadecimal, including an empty string or a
        // T/F code such as "TTTT", so pass the hex key here.
        int decimalValue = int.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);

        uint pow = 16;
        string retVal = string.Empty;
        for (uint testBit = (pow >> 1); testBit > 0; testBit = (testBit >> 1))
        {
            retVal += Convert.ToBoolean(testBit & decimalValue) ? "T" : "F";
        }
        return retVal;
    }

    /// <summary>
    /// Returns an empty list for a style missing from the map; otherwise one name per size for each
    /// code, e.g. GroupingA with key "F" gives "TTTT_4x4", "TTTT_2x2" and "TTTT".
    /// </summary>
    public List<string> GetBlockCodes(GroupingTypes groupingType)
    {
        List<string> retVal = new List<string>();
        if (!MultipleBlocksGrouping.ContainsKey(groupingType))
            return retVal;
        foreach (KeyValuePair<string, List<GroupingInfo>> typePrefabs in MultipleBlocksGrouping[groupingType])
        {
            foreach (GroupingInfo groupingInfo in typePrefabs.Value)
            {
                retVal.Add(ConvertToFFFFcode(typePrefabs.Key) + groupingInfo.PrefabSuffix);
            }

        }
        return retVal;
    }

    /// <summary>
    /// Walks the sizes from (maxX, maxY) down to (1, 1) along diagonals of equal X+Y, larger X
    /// first on ties. For 4 by 4 that gives 4x4, 4x3, 3x4, 4x2, 3x3, 2x4, 4x1, 3x2, 2x3, 1x4, 3x1,
    /// 2x2, 1x3, 2x1, 1x2, 1x1.
    /// </summary>
    private static List<ScenePosition> BlocksOrderingByDecreasingSize(int maxCountBlocksGroupedHorizonally, int maxCountBlocksGroupedVertically)
    {
        List<ScenePosition> positions = new List<ScenePosition>();
        int x = maxCountBlocksGroupedHorizonally;
        int y = maxCountBlocksGroupedVertically;
        for (int i = 0; i < maxCountBlocksGroupedHorizonally * maxCountBlocksGroupedVertically; i++)
        {
            positions.Add(new ScenePosition(x, y));
            if (x == 1 || y == maxCountBlocksGroupedVertically)
            {
                // At a diagonal's end, move to the next lower sum: from (2,4) y becomes 4 - 2 - 1
                // = 1 with x = 4. When y drops below 1 the shortfall comes off x, so from (1,4) y
                // = 0 becomes x = 3, y = 1.
                y = y - (maxCountBlocksGroupedHorizonally - x) - 1; // go on next row
                x = maxCountBlocksGroupedHorizonally;
                if (y < 1)
                {
                    x = maxCountBlocksGroupedHorizonally - (1 - y);
                    y = 1;
                }
            }
            else
            {
                y++;
                x--;
            }
        }
        return positions;
    }
}

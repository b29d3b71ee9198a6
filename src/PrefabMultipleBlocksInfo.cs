/*
 * Marks a prefab built from several child blocks that can later be removed one by one. Each child
 * block is named BlocksRootName followed by a four-letter code of F and T characters.
 * ValidateConsistence checks that every code of the chosen GroupingType has a matching child.
 * AutoSetRootName derives the root from the existing children, and GetBlockByCode finds one block
 * from its code. PrefabMultipleBlocksInfoData carries the same three settings plus an XML string,
 * built either from strings or from a component.
 */
using UnityEngine;
using System.Text.RegularExpressions;

/* Information about prefabs that are multilpe blocks combined into one that has a collider and to renderer
 * But in the same time one that can lose parts of it: blocks can be removed from it.
 * 
 */
[AddComponentMenu("PrefabInfos/PrefabMultipleBlocksInfo")]
public class PrefabMultipleBlocksInfo : MonoBehaviour
{
    public MultipleBlocksGroupingTypes.GroupingTypes GroupingType;
    public string BlocksRootName = string.Empty;
    public bool SolidObject = true;

    static Regex regexTerrainCubeFTCode = new Regex("[F|T][F|T][F|T][F|T]") ;
    
    /// <summary>
    /// Adds one Error entry per expected block that is missing, so an empty result means every code
    /// was found; a null object yields a single error and stops.
    /// </summary>
    public Logs ValidateConsistence(GameObject gobj)
    {
        Logs _logs = new Logs();
        if (gobj == null)
        {
            _logs.Add(new LogEvent(LogEvent.ErrorLevel.Error,"PrefabMultipleBlocksInfo validation error: specified game object is null"));
            return _logs;
        }

        // check if all grouped elements exist
        MultipleBlocksGroupingTypes MultBlocksTypes = new MultipleBlocksGroupingTypes();
        string[] blockcodes = MultBlocksTypes.GetBlockCodes(this.GroupingType).ToArray();
        foreach (string blockcode in blockcodes)
        {
            string subname = BlocksRootName + blockcode;            
            // The child is looked up by the exact root-plus-code name, so a change to
            // BlocksRootName changes every name that is checked.
            if (gobj.transform.FindChild(subname) == null)
                _logs.Add(new LogEvent(LogEvent.ErrorLevel.Error, "PrefabMultipleBlocksInfo: prefab " + gobj.name + " does not contain " + subname));
        }     
        return _logs;
    }
    
    /// <summary>
    /// Each child whose name contains a code overwrites the root, so the last matching child wins;
    /// if no child matches, the root becomes empty.
    /// </summary>
    public void AutoSetRootName()
    {
        string strRootName = string.Empty;
        foreach (Transform child in this.transform)
        {
            GameObject childGobj = child.gameObject;
            // check regex
            Match match = regexTerrainCubeFTCode.Match(childGobj.name);
            if (match != null && match.Value.Length>0)
            {
                // The root is the text before the code, for example child "CubeTFFT" gives a match
                // at index 4 and root "Cube".
                strRootName = childGobj.name.Substring(0,match.Index);
            }
        }
        BlocksRootName = strRootName;
    }

    /// <summary>
    /// Returns the first direct child named root plus code, or null; for example root "Cube" and
    /// code "TFFT" look for "CubeTFFT".
    /// </summary>
    public GameObject GetBlockByCode(string strFTCode)
    {
        string strRequestedName = this.BlocksRootName + strFTCode;
        foreach (Transform childt in this.transform)
        {
            if(childt.gameObject.name==strRequestedName)
                return childt.gameObject;
        }
        return null;
    }
}

/// <summary>
/// PrefabMultipleBlocksInfo data class 
/// </summary>
public class PrefabMultipleBlocksInfoData
{
    public MultipleBlocksGroupingTypes.GroupingTypes GroupingType;
    public string BlocksRootName = string.Empty;
    public bool SolidObject = true;
    /// used just for internal purposes
    public string ComponentsXml = string.Empty;

    public PrefabMultipleBlocksInfoData(string groupingType, string blocksRootName, bool solidObject, string componentsXml)
    {
        BlocksRootName = blocksRootName;
        // Enum.Parse throws if groupingType is not a name of GroupingTypes.
        GroupingType = (MultipleBlocksGroupingTypes.GroupingTypes)System.Enum.Parse(typeof(MultipleBlocksGroupingTypes.GroupingTypes), groupingType);
        SolidObject = solidObject;
        ComponentsXml = componentsXml;
    }

    public PrefabMultipleBlocksInfoData(PrefabMultipleBlocksInfo info, string componentXml)
    {
        GroupingType = info.GroupingType;
        BlocksRootName = info.BlocksRootName;
        SolidObject = info.SolidObject;
        ComponentsXml = componentXml;
    }

}

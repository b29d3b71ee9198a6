/*
 * Converts between level names and the names of the key items for those levels, using fixed
 * exceptions plus string substitution. It also maps four key ids to pack names.
 */
using System;

class NamingConventionManager
{
    public enum NameFrom
    {
        Level,
        Key
    }

    /// <summary>
    /// The enum names the kind of input: Level returns a key name, Key returns a level name, and
    /// any other value returns null.
    /// </summary>
    public static string GetItemNameFrom(NameFrom from, string name)
    {
        switch (from)
        {
            case NameFrom.Level:
                return GetKeyNameFromLevel(name);
            case NameFrom.Key:
                return GetLevelNameFromKey(name);
            default:
                return null;
        }
    }

    public static string KeyToPackConversion(int keyId)
    {
        string packName = string.Empty;
        packName = keyId == 3402 ? "COL_PACK_BON_Welcome_and_Keys" : packName;
        packName = keyId == 3404 ? "COL_PACK_OUT_Welcome_and_Keys" : packName;
        packName = keyId == 3403 ? "COL_PACK_SHD_Welcome_and_Keys" : packName;
        packName = keyId == 566621792 ? "COL_PACK_WLD_Welcome_and_Keys" : packName;
        // Any id that matches none of the four returns an empty string.
        return packName;
    }

    private static string GetKeyNameFromLevel(string levelName)
    {
        if (levelName == "LV_R01_Dungeon01"
            || levelName == "LV_R01_BossD1"
            || levelName == "LV_R01_BossT2")
        {
            return "COL_R01_TrailPass02";
        }
        if (levelName == "LV_WLD_highway01"
            || levelName == "LV_WLD_trail01"
            || levelName == "LV_WLD_trail02"
            || levelName == "LV_WLD_dungeon01")
        {
            return "COL_WLD_TrailPass_Tribe01";
        }
        // Example: LV_R02_Trail01 becomes COL_R02_TrailPass01. Replace is case-sensitive and
        // replaces every occurrence, hence the separate lowercase rules.
        string keyName = levelName;

        keyName = keyName.Replace("LV", "COL");
        keyName = keyName.Replace("Trail", "TrailPass");
        keyName = keyName.Replace("trail", "TrailPass");
        keyName = keyName.Replace("Dungeon", "DungeonPass");
        keyName = keyName.Replace("dungeon", "DungeonPass");

        // These overrides test the original name, so they win over the substitutions above.
        keyName = levelName == "LV_BON_Highway01" ? "COL_BON_TrailPass_Tribe01" : keyName;
        keyName = levelName == "LV_OUT_highway01" ? "COL_OUT_TrailPass_Tribe01" : keyName;
        keyName = levelName == "LV_SHD_highway01" ? "COL_SHD_TrailPass_Tribe01" : keyName;

        return keyName;
    }


    private static string GetLevelNameFromKey(string keyName)
    {
        // Only the generic rule is reversed: COL_R02_TrailPass01 gives LV_R02_Trail01, while
        // COL_WLD_TrailPass_Tribe01 gives LV_WLD_Trail_Tribe01.
        keyName = keyName.Replace("COL", "LV");
        keyName = keyName.Replace("Pass", string.Empty);

        return keyName;
    }
}

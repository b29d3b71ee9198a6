/*
 * Maps between the LanguageCodes flag enum, RFC 1766 style tags such as fr-ca, Unity system
 * languages, localized folder names and file paths. Codes are single bits, so a uint mask can hold
 * any set of them, which GetAllLocalesInBitFlags expands back into a list. Lookups that find
 * nothing fall back to en_us.
 */
using System;
using System.Collections.Generic;

public static class RFC1766Locales
{
    /// <summary>
    /// Values are 1, 4 and 16, each a distinct bit; none is 0 and so matches no mask.
    /// </summary>
    public enum LanguageCodes
    {
        en_us = 1 << 0,
        fr_ca = 1 << 2,
        es_es = 1 << 4,
        none = 0
    }

    /// <summary>
    /// With every bit set, any code passes the mask test in GetAllLocalesInBitFlags.
    /// </summary>
    public const uint AllLanguages = uint.MaxValue;   // 32 languages 

    public static String GetLocalizedFolderName(LanguageCodes lc)
    {
        // en_us content sits at the root, so it gets an empty prefix; fr_ca gives "fr-ca/".
        if (lc == LanguageCodes.en_us)
        {
            return string.Empty;
        }
        else
        {
            string cultureCode = GetRFC1766String(lc);
            return (cultureCode + "/");
        }
    }

    public static List<LanguageCodes> GetAllLocalesInBitFlags(uint flags, bool includeEn_US)
    {
        List<LanguageCodes> result = new List<LanguageCodes>();

		// Enum.GetValues yields ascending values, so results come out in value order; flags 20
		// with includeEn_US false gives fr_ca and es_es.
		foreach (LanguageCodes value in Enum.GetValues(typeof(LanguageCodes))) 
        {
            if (!includeEn_US && value == LanguageCodes.en_us)
            {
                continue;
            }

			if (((uint)value & flags) != 0) 
            {
				result.Add(value);
			}
		}

        return result;
    }

    public static string GetLanguage(LanguageCodes lc)
    {
        string str = lc.ToString();
        // fr_ca splits into "fr" and "ca"; the first token is returned.
        string[] tokens = str.Split("_".ToCharArray());
        GameFlow.Log(string.Concat("GetLanguage( ", str, " ) ->", tokens[0]));
        return tokens[0];
    }

    public static string GetRFC1766String(LanguageCodes lc)
    {
        // For example fr_ca becomes "fr-ca".
        return lc.ToString().ToLower().Replace("_", "-");
    }

    public static LanguageCodes GetRFC1766(UnityEngine.SystemLanguage lc)
    {
        // Only French and Spanish get their own code; every other language falls to en_us.
        switch (lc)
        {
            case UnityEngine.SystemLanguage.French:          // 14
                return LanguageCodes.fr_ca;
            case UnityEngine.SystemLanguage.Spanish:         //34
                return LanguageCodes.es_es;
            case UnityEngine.SystemLanguage.English:         //10
            default:
                return LanguageCodes.en_us;
        }
    }

    public static LanguageCodes GetRFC1766(String RFC1766String)
    {
        // "FR-CA" normalizes to "fr_ca" to match the member name.
        string str = RFC1766String.ToLower().Replace("-", "_");
        LanguageCodes lc = LanguageCodes.en_us;
        // Enum.Parse throws for a name that is no member, such as "de_de", and the catch returns
        // en_us.
        try
        {
            lc = (LanguageCodes)Enum.Parse(typeof(LanguageCodes), str);
        }
        catch
        {
            lc = LanguageCodes.en_us;
        }
        return lc;
    }

    public static bool TryGetLanguageCode(string path, out LanguageCodes lcout)
    {
        string s0 = path.ToLower();
		// Codes are tried in ascending value order and the first tag found in the path wins;
		// "bundles/fr-CA/x.xml" gives fr_ca. none, value 0, is tried first with tag "none".
		foreach( LanguageCodes lc in Enum.GetValues( typeof(LanguageCodes) ) )
		{
            string cultureCode = GetRFC1766String(lc);
            if (s0.Contains(cultureCode))
			{
				lcout = lc;
                return true;
			}
		}
		// No tag found: returns false with en_us in the out value.
		lcout = LanguageCodes.en_us;
        return false;
    }
}

/*
 * CashShopFilter pairs an in-game name with a prefab name and a vendor catalog id. CashShopXML
 * only holds a list of these filters: Awake logs a warning with its GameObject as context, and its
 * other handlers do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class CashShopFilter
{
    public string InGameName;
    public string PrefabName;
    public int VendorCatalogId;
    
    public CashShopFilter(string inGameName, string prefabName, int vendorCatalogId)
    {
        this.InGameName = inGameName;
        this.PrefabName = prefabName;
        this.VendorCatalogId = vendorCatalogId;
    }
}

public class CashShopXML : MonoBehaviour 
{
    public List<CashShopFilter> CashShopFilters = new List<CashShopFilter>();

    protected void Awake()
    {
        Debug.LogWarning("CashShopFilter component commented out! but the GameObject is still somewhere! Please someone find it and delete it.",
            gameObject);
    }
    
    void OnEnable()
    {
    }

    void OnApplicationQuit()
    {
    }

}

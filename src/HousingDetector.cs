/*
 * Box-shaped trigger zone in the house that ties a placed item to a housing node. Start sizes a
 * trigger BoxCollider from Size and pairs the zone with a HousingNodeBridge whose assignable is
 * this component. SetHousingItem downloads the item's prefab bundle, and the download callback
 * spawns it and runs the enter and place hooks. Placing reports the item id to the node, and
 * taking clears it. Subclasses override the virtual hooks and UpdateVisual.
 */
using A2m.Server;
using UnityEngine;


public class HousingDetector : DataComponentAccessor, IHousingAssignable
{
    /// <summary>
    /// Half-extent along x and z and full height along y, measured from the object's pivot.
    /// </summary>
    [MQ]
    public Vector3 Size = Vector3.zero;
    
    protected BoxCollider _boxCollider = null;
    protected HousingNode _housingNode = null;
    
    public virtual void Start () 
    {
        _boxCollider = gameObject.GetComponent<BoxCollider>();
        if (!_boxCollider)
        {
            _boxCollider = gameObject.AddComponent<BoxCollider>();
        }
        
        _boxCollider.isTrigger = true;
        // Horizontal sizes double because Size holds half-widths, while height stays whole; Size
        // (1, 2, 3) gives a collider of (2, 2, 6).
        _boxCollider.size = new Vector3(Size.x * 2f, Size.y, Size.z * 2f);
        // Raising the center by half the height puts the box's bottom at the pivot, so the box
        // spans 0 to Size.y, matching DrawBox.
        _boxCollider.center = new Vector3(0, Size.y * 0.5f, 0);
        
        // An existing bridge is reused before a new one is added; both assignments yield a
        // HousingNodeBridge, which the cast below relies on.
        _housingNode = GetComponent<HousingNodeBridge>();
        if ( _housingNode == null)
            _housingNode = gameObject.AddComponent<HousingNodeBridge>();
        
        (_housingNode as HousingNodeBridge).HousingAssignable = this;
    }
    
    public BoxCollider GetBox() 
    {
        return _boxCollider;
    }
    
    /// <summary>
    /// The length of the collider's extents vector serves as the radius of a sphere around the box;
    /// the squared form skips the square root for comparisons.
    /// </summary>
    public float GetSqrRadius() 
    {
        return _boxCollider.extents.sqrMagnitude;
    }
    
    public float GetRadius() 
    {
        return _boxCollider.extents.magnitude;
    }
    
    /// <summary>
    /// Adds the local center offset to the world position without applying rotation or scale.
    /// </summary>
    public Vector3 GetCenter() 
    {
        return transform.position + _boxCollider.center;
    }
    
    public virtual void UpdateVisual() 
    {
    }
    
    /// <summary>
    /// UpdateVisual runs on every gizmo pass so subclasses can draw their own markers.
    /// </summary>
    public void OnDrawGizmos()
    {
        UpdateVisual();
    }
    
    public void DrawSphere(Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawWireSphere(GetCenter(), _boxCollider.extents.magnitude);
    }
    
    public void DrawBox(Color color)
    {
        // Rotates the eight corners of the same box the collider covers and draws its twelve edges
        // with Debug.DrawLine.
        Vector3 objectPosition = transform.position;
        Quaternion objectRotation = transform.rotation;
        
        Vector3 bl = objectPosition + objectRotation * new Vector3( -Size.x, 0f, -Size.z);
        Vector3 fl = objectPosition + objectRotation * new Vector3( -Size.x, 0f,  Size.z);
        Vector3 fr = objectPosition + objectRotation * new Vector3(  Size.x, 0f,  Size.z);
        Vector3 br = objectPosition + objectRotation * new Vector3(  Size.x, 0f, -Size.z);
        
        Vector3 ul = objectPosition + objectRotation * new Vector3( -Size.x, Size.y, -Size.z);
        Vector3 ll = objectPosition + objectRotation * new Vector3( -Size.x, Size.y,  Size.z);
        Vector3 up = objectPosition + objectRotation * new Vector3(  Size.x, Size.y,  Size.z);
        Vector3 ur = objectPosition + objectRotation * new Vector3(  Size.x, Size.y, -Size.z);
        
        Debug.DrawLine(bl, fl, color);
        Debug.DrawLine(bl, br, color);
        Debug.DrawLine(bl, ul, color);
        
        Debug.DrawLine(fl, fr, color);
        Debug.DrawLine(fl, ll, color);
        
        Debug.DrawLine(fr, br, color);
        Debug.DrawLine(fr, up, color);
        
        Debug.DrawLine(br, ur, color);
        
        Debug.DrawLine(ul, ll, color);
        Debug.DrawLine(ul, ur, color);
        
        Debug.DrawLine(ll, up, color);
        
        Debug.DrawLine(up, ur, color);
    }
    
    public virtual void OnDrawGizmosSelected()
    {
        DrawBox(Color.green);
    }

    public virtual void SetHousingItem(HousingItem item)
    {
        // The bundle is named by the item's PrefabName; OnPrefabDownloadComplete continues once it
        // arrives.
        ItemDescription desc = GameGlobals.ItemHandler.GetItemFromId(item.ItemId);
        
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPrefabDownloadComplete, null, desc.PrefabName, false);
    }
    
    void OnPrefabDownloadComplete(string prefabName, object data)
    {        
        AssetBundleDownload assetDownloader = GameFlow.SceneData.AssetBundleObjects[prefabName];
        var mainAsset =  assetDownloader.GetMainAsset();
        
        // The prefab is spawned at the origin with no rotation; without a HousingObject it is
        // reported and the hooks are skipped.
        GameObject perfabObj = (GameObject)UnityEngine.Object.Instantiate(mainAsset, Vector3.zero, Quaternion.identity);
        HousingObject newObj = perfabObj.GetComponent<HousingObject>();
        if(!newObj)
        {
            Debug.LogError("Spawned object must contain a HousingObject component.");
            return;
        }
        
        // OnObjectEnter runs before OnPlaceObject, so subclasses see the enter hook first.
        OnObjectEnter(newObj);
        OnPlaceObject(newObj);
    }
    
    public virtual void OnPlaceObject(HousingObject housingObject)
    {
        // The item is resolved back from the spawned object's prefab name; without a description
        // the node is left unchanged.
        ItemDescription desc = GameGlobals.ItemHandler.GetItemFromPrefabName(housingObject.PrefabName);
        if(desc == null)
        {
            Debug.LogError(string.Format("Couldn't find ItemDescription for prefab {0}", housingObject.PrefabName));
            return;
        }
        
       // The node receives the item id with an empty string as its second argument.
       _housingNode.OnUserSetHousingItem( desc.ItemId, string.Empty);
        
    }
    
    public virtual void OnTakeObject(HousingObject housingObject)
    {
        // Taking an object clears the node's item.
        _housingNode.OnUserDelHousingItem();
    }
    
    public virtual void OnObjectEnter(HousingObject housingObject) {}
    
    public virtual void OnObjectLeave(HousingObject housingObject) {}
}

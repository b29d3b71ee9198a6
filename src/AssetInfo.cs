/// <summary>
/// Describes one downloadable asset: its name, kind, source, bundle size in kilobytes, version
/// string, level-editor flag and a bitmask of supported locales. Name, kind and the editor flag are
/// fixed by the constructor, while source, size, locales and version can be changed later;
/// IsLocaleSupported tests the locale mask.
/// </summary>
public class AssetInfo
{
    public enum SourceAsset
    {
        DraraRexGame,
        VirtualGoods
    } 
	
    public enum TypeAsset
    {        
        Prefab,
        Audio,
        Texture2D,
        Level,
        XML,
        WebPlayer,
        NavMesh,
        JbossServer,
        Unknown
    }

    public string _name;
    private TypeAsset _assetType;
    private SourceAsset _assetSource;
    private int _bundleFileSizeKb;
    private string _version;
    private bool _isUsableInLevelEditor;
    /// <summary>
    /// Bitmask of supported locales, tested against language codes by IsLocaleSupported; the 1u
    /// default is replaced by whatever the constructor receives.
    /// </summary>
    private uint _locales = 1u;
               
    public AssetInfo(string name, TypeAsset assetType, int bundleFileSizeKb, uint locales, string version, bool isUsableInLevelEditor, SourceAsset assetSource)
    {        
        _name = name;
        _assetType = assetType;        
        _bundleFileSizeKb = bundleFileSizeKb;
        _locales = locales;
        _version = version;
        _isUsableInLevelEditor = isUsableInLevelEditor;
        _assetSource = assetSource;
    }
        
    public string Name
    {
        get{
            return _name;
        }
    }        
    public TypeAsset AssetType
    {
        get{
            return _assetType;
        }
    }
    public SourceAsset AssetSource
    {
        get{
            return _assetSource;
        }
        set{
            _assetSource = value;
        }
    }
    public int BundleFileSizeKb
    {
        get { return _bundleFileSizeKb; }
        set { _bundleFileSizeKb = value; }
    }    
    public uint Locales
    {
        get { return _locales; }
        set { _locales = value; }
    }     
    public string Version
    {
        get { return _version; }
        set { _version = value; }
    }    
    public bool IsUsableInLevelEditor
    {
        get
        {
            return _isUsableInLevelEditor;
        }
    }
    public bool IsLocaleSupported(RFC1766Locales.LanguageCodes lc)
    {
        // Any shared bit counts as support: with a mask of 5 and a code whose value is 4, 5 & 4 =
        // 4 is non-zero, so the result is true; a mask of 0 supports nothing.
        if ((_locales & (int)lc) != 0)
        {
            return true;
        }
        return false;
    }
}

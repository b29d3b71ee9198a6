// One built asset in one language: the object, its path in the project and its asset type.
public class AssetBuildInfo
{
	public RFC1766Locales.LanguageCodes Locale = RFC1766Locales.LanguageCodes.en_us;
	public UnityEngine.Object Obj;
	public string UnityPath = string.Empty;
	public AssetInfo.TypeAsset TypeAsset;
}

// The quick slots by HotkeyIndex that the code names.
public enum eHotKey
{
	ePetMode = 4
}

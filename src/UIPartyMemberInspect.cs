using UnityEngine;

// The inspect zone of a party member's portrait: hovering it shows the member's name in the
// inspector.
public class UIPartyMemberInspect : MonoBehaviour, IInspectable
{
	private string _playerName = string.Empty;

	public void SetPlayerName(string playerName)
	{
		_playerName = playerName ?? string.Empty;
	}

	void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		inspectorInfos.InspectedName = _playerName;
		inspectorInfos.UseSimpleTooltip = true;
	}

	void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}

	void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
}

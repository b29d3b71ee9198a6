/// <summary>
/// Pre, update and post inspector hooks, each taking the inspected-object infos by reference so
/// implementers can change them in place.
/// </summary>
public interface IInspectable
{
    void PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos);
    void UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos);
    void PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos);
}

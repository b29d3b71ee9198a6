using UnityEngine;

/// <summary>
/// Will cause a violent terminaison of the tutorial when active
/// </summary>
[AddComponentMenu("UI/Tutorial/ExitConditions/TurorialObjectExitCondition")]
public class TurorialObjectExitCondition : TurorialExitCondition
{
    //Scene object to get the TutorialElement component from
    public string SceneObjectName;
    
    /// <summary>
    /// The lookup by name happens here, in Start; OnEnable runs before Start, so the
    /// component is enabled again once the element is found.
    /// </summary>
    protected void Start()
    {
        string objectNewName = ConvertName(SceneObjectName);
        GameObject sceneObject = GameFlow.GetSceneObject(objectNewName);
        if (sceneObject != null)
        {
            TutorialElement = sceneObject.GetComponent<TutorialElement>();
        }
        if (TutorialElement != null && enabled)
        {
            enabled = false;
            enabled = true;
        }
    }

    private string ConvertName(string objectName)
    {
        switch (objectName)
        {
            //Helping user remember Instance Name
            case "Slave":
                return  (GameFlow.Slave != null) ? GameFlow.Slave.name : string.Empty;
            case "Player":
                return (GameFlow.Player != null) ? GameFlow.Player.name : string.Empty;
            default:
                return objectName;
        }
    }
}

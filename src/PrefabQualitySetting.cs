/*
 * Holds per-prefab quality thresholds. At Awake, when the configured animation quality is below
 * this prefab's animationLevel, it disables its Animation and AnimationController components. A
 * static check decides from an object's components whether it qualifies for this component.
 */
using UnityEngine;

public class PrefabQualitySetting : MonoBehaviour
{
    /// <summary>
    /// The initialisers take the default quality level; Unity then overwrites them with any
    /// serialized values.
    /// </summary>
    public int objectLevel = GameFlow.GetDefaultQualityLevel();
    public int animationLevel = GameFlow.GetDefaultQualityLevel();
    public int vfxLevel = GameFlow.GetDefaultQualityLevel();

    void Awake()
    {
        if (GameFlow.QualityInfosSetting.animationLevel < animationLevel)
        {
            // GetComponentsInChildren also returns components on this object itself.
            Animation[] animations = GetComponentsInChildren<Animation>();
            foreach (Animation animation in animations)
            {
                animation.enabled = false;
            }

            AnimationController[] animationControllers = GetComponentsInChildren<AnimationController>();
            foreach (AnimationController animationController in animationControllers)
            {
                animationController.enabled = false;
            }
        }
    }

    public static bool CanAddQualitySettinComponent(GameObject gobj)
    {
        bool hasOnlyMultiplayerScriptOnTheRoot = true;

        // Objects with block info, box or sphere colliders, or no MeshFilter are ruled out first.
        if (MeshCombinePrefab.HaveComponentOfType(gobj, typeof(PrefabMultipleBlocksInfo), true) == true ||
            MeshCombinePrefab.HaveComponentOfType(gobj, typeof(BoxCollider), true) == true ||
            MeshCombinePrefab.HaveComponentOfType(gobj, typeof(SphereCollider), true) == true ||
            MeshCombinePrefab.HaveComponentOfType(gobj, typeof(MeshFilter), true) == false)
            return false;


        Component[] comps = gobj.GetComponents(typeof(MonoBehaviour));

        // After that, every MonoBehaviour on the object itself must be one of the five listed
        // types; any other type makes the result false.
        foreach (Component comp in comps)
        {
            if (comp.GetType() != typeof(ObjectSizeInfo) &&
                comp.GetType() != typeof(ServerObjectSizeInfo) &&
                comp.GetType() != typeof(PrefabLevelEditorInfo) &&
                comp.GetType() != typeof(MeshCombinePrefab) &&
                comp.GetType() != typeof(PrefabMultipleBlocksInfo))
            {
                hasOnlyMultiplayerScriptOnTheRoot = false;
            }
        }

        return hasOnlyMultiplayerScriptOnTheRoot;
    }
}

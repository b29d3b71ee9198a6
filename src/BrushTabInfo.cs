using UnityEngine;

public class BrushTabInfo : MonoBehaviour
{
    /// <summary>
    /// The numeric values are relied on elsewhere, so append new tabs at the end.
    /// </summary>
    public enum LevelEditorToolTab
    {
        //don't change the order of the enumerations, otherwise the values inside the labels folder gonna be a mess
        Terrain = 0,
        BasicGamePlay,
        Moving,
        Coop,
        Item_Projectiles,
        Item_ingredients,
        NPC,
        Enemies,
        Themes,
        House
    };

    public LevelEditorToolTab ToolTab;
}

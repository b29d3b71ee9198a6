/*
 * Collects the scene's top-level UIContainers once at start, then draws each one and logs its name
 * on every OnGUI call, which Unity can make several times per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Miscellaneous/UITester")]
public class UITester : MonoBehaviour
{
    private List<UIContainer> _uiElements = new List<UIContainer>();
	
    private void Start()
    {
        UnityEngine.Object[] uiElements = GameObject.FindSceneObjectsOfType(typeof(UIContainer));
        foreach (UnityEngine.Object uiElement in uiElements)
        {
            if (((UIContainer)uiElement).transform.parent == null)

            {
                _uiElements.Add(uiElement as UIContainer);
            }
        }
    }

    private void OnGUI()
    {
        foreach (UIContainer container in _uiElements)
        {
            Debug.Log("DrawContainer " + container.name);
            container.DrawContainer();
        }
    }
}

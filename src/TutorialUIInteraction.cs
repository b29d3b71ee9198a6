/*
 * Finds the UI elements for a tutorial step by hierarchy path, then runs the button highlighting.
 * Paths are searched under either an element created by a TutorialUIInstantiationEntrySetting or
 * the HUD window. The first match becomes UIItem, and later matches join UIInteractableItems. When
 * a path is missing and MenuToInstatiate is set, that menu is opened, and the search runs again
 * once the menu has been instantiated.
 */
using UnityEngine;

using System.Collections.Generic;

[AddComponentMenu("UI/Tutorial/Interactions/TutorialUIInteraction")]
public class TutorialUIInteraction : TutorialButtonInteraction
{
    public bool					UseInstantiatedUI		= false;		// because we instantiate some UI elements, paths are different for them
    public List<string>			UIPaths					= new List<string>();
    public string				MenuToInstatiate		= string.Empty;

    private bool				_instantiateMenu		= false;

    public override Rect SetFocus()
    {
        // UIItem is cleared each time, so a target from an earlier focus is not kept when no path
        // matches.
        UIItem		= null;

        if (UseInstantiatedUI)
        {
            TutorialUIInstantiationEntrySetting instantiationSetting	= GetComponent<TutorialUIInstantiationEntrySetting>();

            if (instantiationSetting != null && instantiationSetting.InstantiatedElement != null)
            {
                // we found one of the ui path, return it
                if (UIPaths.Count > 0)
                {
                    GetUIElements(instantiationSetting.InstantiatedElement.transform);
                }
                // or search for the uibasecomponent in the object
                else
                {
                    // Without paths, the instantiated object's own UIBaseComponent becomes the
                    // target.
                    UIItem	= instantiationSetting.InstantiatedElement.GetComponent<UIBaseComponent>();
                }
            }
        }
        else if (UIPaths.Count > 0)
        {
            GetUIElements(GameFlow.HUDWindow.transform);
        }

        Rect result		= base.SetFocus();

        return result;
    }

    private void GetUIElements(Transform parentObject)
    {
        foreach (string uiPath in UIPaths)
        {
            Transform uiObject		= parentObject.FindChild(uiPath);

            Debug.Log("uiPath : " + uiPath + " : uiObject : " + uiObject);
            if (uiObject != null)
            {
                UIBaseComponent result	= uiObject.GetComponent<UIBaseComponent>();

                if (result != null)
                {
                    if (UIItem == null)
                        UIItem	= result;
                    else if (!UIInteractableItems.Contains(result))
                        UIInteractableItems.Add(result);
                }
            }
            else if (!string.IsNullOrEmpty(MenuToInstatiate) && !_instantiateMenu)
            {
                if (GameFlow.HUDWindow.MenuExist(MenuToInstatiate))
                {
                    GameFlow.HUDWindow.MenuInstantiateDone	-= OnMenuToInstatiateDownloaded;
                    // Removing and then adding keeps a single subscription when several paths are
                    // missing.
                    GameFlow.HUDWindow.MenuInstantiateDone	+= OnMenuToInstatiateDownloaded;
                    GameFlow.HUDWindow.OpenMenu(MenuToInstatiate);
                }
            }
        }
    }

    private void OnMenuToInstatiateDownloaded(string menuName, object data)
    {
        // The flag is set on any completed instantiation, so later missing paths no longer open
        // the menu; only a matching menu name starts the new search.
        _instantiateMenu	= true;

        if (menuName == MenuToInstatiate)
        {
            GameFlow.HUDWindow.MenuInstantiateDone	-= OnMenuToInstatiateDownloaded;
            GetUIElements(GameFlow.HUDWindow.transform);
        }
    }
}

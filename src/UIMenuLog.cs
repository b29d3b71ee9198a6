/*
 * Opens and switches interface elements through a shared menu object, Z_Menu, which Start looks up
 * once. ShowMenu records a named element, opens the menu 20 to the right and 40 below it, and
 * disables input on that element. SwitchMenu then moves a second element into the recorded
 * element's place, swaps the two positions if the second element was already shown or hides the
 * recorded one if not, then shows the second element, hides the menu and re-enables the recorded
 * element. SwitchMenu needs an earlier ShowMenu call to set _interfaceElement.
 */
using UnityEngine;

public class UIMenuLog : MonoBehaviour
{
    private GameObject _menu;
    private GameObject _interfaceElement;

    
    // Use this for initialization
    void Start ()
    {
        _menu = GameObject.Find("Z_Menu");
    }
    
    // Update is called once per frame
    public void Update ()
    {
    }

    public void ShowMenu(string interfaceElementName)
    {
        // GameObject.Find returns null for a missing or inactive object, and the next line would
        // then throw.
        _interfaceElement = GameObject.Find(interfaceElementName);

        UIContainer   interfaceContainer = _interfaceElement.GetComponent<UIContainer>();
        UIScrollViewContainer menuContainer = _menu.GetComponent<UIScrollViewContainer>();

        // An element at (100, 50) puts the menu at (120, 90).
        menuContainer.RenderWindow.WindowParams.x = interfaceContainer.RenderWindow.WindowParams.x + 20;
        menuContainer.RenderWindow.WindowParams.y = interfaceContainer.RenderWindow.WindowParams.y + 40;
        menuContainer.SetDisplay(true);

        interfaceContainer.SetEnableUI(false);
    }

    public void SwitchMenu(string switchIEName)
    {
        // Get Ie from which we want to switch.
        GameObject switchIE = GameObject.Find(switchIEName);
        UIContainer switchIeContainer = switchIE.GetComponent<UIContainer>();

        // Get Ie from which we are currently in.
        UIContainer currentIeContainer = _interfaceElement.GetComponent<UIContainer>();
        
        // The target's old position is saved first, because the next two lines overwrite it before
        // it can be handed to the current element.
        float buffX = switchIeContainer.RenderWindow.WindowParams.x;
        float buffY = switchIeContainer.RenderWindow.WindowParams.y;

        switchIeContainer.RenderWindow.WindowParams.x = currentIeContainer.RenderWindow.WindowParams.x;
        switchIeContainer.RenderWindow.WindowParams.y = currentIeContainer.RenderWindow.WindowParams.y;

        if(switchIeContainer.GetDisplay())
        {
            currentIeContainer.RenderWindow.WindowParams.x = buffX;
            currentIeContainer.RenderWindow.WindowParams.y = buffY;
        }
        else
            currentIeContainer.SetDisplay(false);


        switchIeContainer.SetDisplay(true);

        UIScrollViewContainer menuContainer = _menu.GetComponent<UIScrollViewContainer>();
        menuContainer.SetDisplay(false);

        // Input is re-enabled even when the current element was hidden just above.
        currentIeContainer.SetEnableUI(true);
    }
}

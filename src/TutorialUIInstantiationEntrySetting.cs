/*
 * Entry task that creates a copy of a UI prefab under the HUD's screen interaction controller when
 * validated and destroys it when disabled. Both steps refresh the controller's UIContainer. After
 * creation, SettingType configures the copy; the arena timer type sets a background from an arena
 * number and starts a timer.
 */
using UnityEngine;

[AddComponentMenu("UI/Tutorial/EntrySettings/UIInstantiation")]
public class TutorialUIInstantiationEntrySetting : UIBaseTurorialEntryTask {

    public enum InstantiationEntrySettingType
    {
        ArenaTimer,
    }

    public InstantiationEntrySettingType SettingType;
    public string SettingContext;
    public GameObject UIElement;
    private GameObject _uiElement;

    public GameObject InstantiatedElement
    {
        get
        {
            return _uiElement;
        }
    }

    protected virtual void OnDisable()
    {
        if (_uiElement != null && Validated)
        {
            DestroyImmediate(_uiElement);
            UIContainer container = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
            container.UpdateChilds();
        }
    }

    public override bool Validate()
    {
        if (UIElement != null)
        {
            Validated = true;
            _uiElement = (GameObject)Instantiate(UIElement);
            // The copy is named after this component, for example "Step3_UIElement", and
            // InstantiatedElement exposes it.
            _uiElement.name = name + "_UIElement";
            _uiElement.transform.parent = GameFlow.HUDWindow.ScreenInteractionController.transform;
            UIContainer container = GameFlow.HUDWindow.ScreenInteractionController.GetComponent<UIContainer>();
            container.UpdateChilds();

            SetUIElement();
        }
        return Validated;
    }

    private void SetUIElement()
    {
        switch (SettingType)
        {
            case InstantiationEntrySettingType.ArenaTimer:
                int arenaNumber = 1;
                // A failed parse sets arenaNumber to 0, not the initial 1, because TryParse always
                // writes its out value.
                int.TryParse(SettingContext, out arenaNumber);
                UIArenaHandler arenaHandler = _uiElement.GetComponent<UIArenaHandler>();
                arenaHandler.GetComponent<UITransitionHandler>().Duration = 0.5f;
                arenaHandler.SetBackground(0, arenaNumber);
                arenaHandler.StartTimer(Time.time, 1000f);
            break;
        }
    }
}

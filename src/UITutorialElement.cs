/*
 * Fills one tutorial row: the name label, the completed icon, the background, and a play button
 * whose click sends "TutorialSelected" with the tutorial's name.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UITutorialElement")]
public class UITutorialElement : MonoBehaviour
{
    
    private UIButton _tutorialButton;
    private UILabel _tutorialName;
    private UILabel _completedIcon;
    private UILabel _tutorialBackground;

    public string TutorialName { get; set; }

    /// <summary>
    /// Child widgets are looked up by name here, so the setters below rely on Awake having already
    /// run.
    /// </summary>
    void Awake()
    {
        _tutorialName = transform.FindChild("Name").GetComponent<UILabel>();
        _completedIcon = transform.FindChild("CompletedIcon").GetComponent<UILabel>();

        _tutorialBackground = transform.FindChild("Background").GetComponent<UILabel>();
        _tutorialButton = transform.FindChild("PlayButton").GetComponent<UIButton>();
    }

    public void SetDisplayedTutorialName(string name)
    {
        _tutorialName.SetText(name);
    }

    public void DisplayCompletedIcon()
    {
        _completedIcon.SetDisplay(true);
    }

    public void SetBackground(bool show)
    {
        _tutorialBackground.SetDisplay(show);
    }

    /// <summary>
    /// TutorialName must be set first, because both the button's name and its click data come from
    /// it.
    /// </summary>
    public void SetButtonInteraction()
    {
        _tutorialButton.name = "TutorialButton_" + TutorialName;
        _tutorialButton.MessageOnClick = "TutorialSelected";
        _tutorialButton.MessageDataOnClick = TutorialName;
    }




}

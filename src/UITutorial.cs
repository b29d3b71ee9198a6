/*
 * Runs a step-by-step tutorial built from the objects under this one. GetTutorialSteps, called
 * from Start, turns each active descendant into a step sorted by name. It then either hides this
 * object or starts the tutorial when the object is in TutorialData.TutorialFocus. StartTutorial
 * opens the tutorial dialog menu, and OnMenuInstantiated caches it and sets _updateTutorial, which
 * makes Update run the current step's entry tasks and show its current interaction. OnValidation
 * moves through interactions and marks the step done, and Update then advances to the next step
 * until none remain and TutorialEnd closes the dialog. If the object is disabled after starting
 * but before completion, the tutorial is aborted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("UI/Tutorial/UITutorial")]
public class UITutorial : MonoBehaviour
{
    public string Name = string.Empty;

    public string DialogStart = string.Empty;

    public string DialogEnd = string.Empty;

    public bool AvailableInNavigator;

    public string IntroTutorial = string.Empty;

	public bool LeavingTutorialMenuOpened;

    public bool ProcessDialogText;

    public TutorialElement TutorialElement;

    [NonSerialized]
    public bool Completed;

    private const float STEP_VALIDATION_MAX_TIME = 5.0f;
 
    private UITutorialDialog _uiTutorialDialog;

    private List<TutorialStep> _tutorialSteps = new List<TutorialStep>();

    /// <summary>
    /// Index into the name-sorted _tutorialSteps; reaching Count means every step has run and the
    /// next processed update ends the tutorial.
    /// </summary>
    private int _currentStep;

    /// <summary>
    /// Index into the current step's StepInteractions; SetNextTutorialStep resets it to 0.
    /// </summary>
    private int _currentStepInteraction;

    /// <summary>
    /// When true, the next Update processes the current step once; it is cleared as soon as a step
    /// is processed.
    /// </summary>
    private bool _updateTutorial;

    /// <summary>
    /// Set by OnValidation so the step change happens in Update rather than inside the validation
    /// call.
    /// </summary>
    private bool _stepCompleted;

    private bool _tutorialStarted;

    /// <summary>
    /// Name of the menu that must stay open while the tutorial runs; TutorialEnd clears it.
    /// </summary>
    private string _tutorialRequiredMenu = string.Empty;

    /// <summary>
    /// float.MaxValue means no timer is running; OnValidation sets Time.time once the last
    /// interaction of a step is validated and resets it when the step validates.
    /// </summary>
    private float _allInteractionsDoneTime = float.MaxValue;

    public List<TutorialStep> TutorialSteps
    {
        get
        {
            return _tutorialSteps;
        }
    }

    private void Start()
    {
        GetTutorialSteps();
    }

    public void StartTutorial()
    {
        _tutorialStarted = true;

        gameObject.SetActive(true);
        // Removing before adding keeps the handler from being subscribed twice when StartTutorial
        // runs again.
        GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated;
        GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiated;
        _tutorialRequiredMenu = GameFlow.HUDWindow.TutorialDialog.MenuName;

        if (!GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.TutorialDialog))
        {
            GameFlow.TutorialManager.AbortTutorial("Tutorial dialog window failed to open");
        }
    }

    /// <summary>
    /// Only the tutorial dialog's instantiation with a non-null Menu is handled; the handler then
    /// unsubscribes and closes an open companion dialog so the two dialogs are not shown together.
    /// </summary>
    public void OnMenuInstantiated(string menuName, object data)
    {
        if (menuName == GameFlow.HUDWindow.TutorialDialog.MenuName && GameFlow.HUDWindow.TutorialDialog.Menu != null)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiated;
            if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.CompanionDialog))
            {
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.CompanionDialog);
            }
            _uiTutorialDialog = GameFlow.HUDWindow.TutorialDialog.Menu.GetComponent<UITutorialDialog>();
            _updateTutorial = true;
        }
    }

    private void Update()
    {
        // Consumed first so that SetNextTutorialStep sets _updateTutorial and the new step is
        // processed in this same frame.
        if (_stepCompleted)
        {
            _stepCompleted = false;
            SetNextTutorialStep();
        }

        if (_updateTutorial && _uiTutorialDialog != null)
        {
            if (_tutorialSteps.Count > 0 && _currentStep < _tutorialSteps.Count)
            {
                _tutorialSteps[_currentStep].GameObject.SetActive(true);
                _updateTutorial = false;

                if (_tutorialSteps[_currentStep].StepEntryTasks.Count > 0)
                {
                    foreach (UIBaseTurorialEntryTask tutorial in _tutorialSteps[_currentStep].StepEntryTasks)
                    {
                        if (!tutorial.Validate())
                        {
                            // A failed entry condition ends the tutorial normally, with its
                            // FailedMessage as the end dialog; any other failed entry task aborts.
                            // Update returns after a failure.
                            if (tutorial is UIBaseTurorialEntryCondition)
                            {
                                DialogEnd = ((UIBaseTurorialEntryCondition)tutorial).FailedMessage;
                                TutorialEnd();
                            }
                            else
                            {
                                GameFlow.TutorialManager.AbortTutorial(string.Format("Entry task failed, leading to tutorial termination {0}", tutorial.name));
                            }
                            return;
                        }
                    }
                }

                if (_tutorialSteps[_currentStep].StepInteractions.Count > 0)
                {
                    UIBaseTurorialInteraction interaction = _tutorialSteps[_currentStep].StepInteractions[_currentStepInteraction];

                    // A confirmation is shown only when its focus rect has a positive x; otherwise
                    // _updateTutorial stays true and the whole block, entry tasks included, reruns
                    // next frame.
                    if (interaction is ConfirmationInteraction)
                    {
                        if (interaction.SetFocus().x > 0)
                        {
                            SetInteraction(interaction);
                        }
                        else
                        {
                            _updateTutorial = true;
                        }
                    }
                    else
                    {
                        SetInteraction(interaction);
                    }
                }
                else if (_tutorialSteps[_currentStep].StepValidations.Count > 0)
                {
                    // A step with validations but no interactions hides the dialog and waits for
                    // OnValidation to report all validations done.
                    TutorialData.SetTutorialFocus(gameObject);
                    _uiTutorialDialog.EnableDialog(false, false);
                }
                else
                {
                    // A step with no interactions or validations is skipped; because
                    // _updateTutorial is set again, the next step runs on the following frame.
                    SetNextTutorialStep();
                }
            }
            else
            {
                TutorialEnd();
            }
        }
    }

    private void HandleTutorialFlowError()
    {
        if (TutorialData.IsTutorialInProgress() && !string.IsNullOrEmpty(_tutorialRequiredMenu) && !GameFlow.HUDWindow.IsMenuOpen(_tutorialRequiredMenu))
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Unexpected end to tutorial cause by early closing of {0}",_tutorialRequiredMenu));
        }

        if (Time.time - _allInteractionsDoneTime > STEP_VALIDATION_MAX_TIME)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Validation time out for step {0}", _currentStep));
        }
    }

    private void TutorialEnd()
    {
        // Hides the interaction at _currentStepInteraction of the last step, if that index exists
        // in it.
        if (_tutorialSteps.Count > 0 && _tutorialSteps[_tutorialSteps.Count - 1].StepInteractions.Count > _currentStepInteraction)
        {
            _tutorialSteps[_tutorialSteps.Count - 1].StepInteractions[_currentStepInteraction].gameObject.SetActive(false);
        }

        // Completed keeps OnDisable from aborting when this object is later disabled.
        Completed = true;
        _updateTutorial = false;
        _tutorialRequiredMenu = string.Empty;
        TutorialData.SetTutorialFocus(gameObject);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.TutorialDialog);
        GameFlow.TutorialManager.OnTutorialComplete();
    }

    private void SetNextTutorialStep()
    {
        // Expects _currentStep to be a valid index; moving past the last step makes the next
        // Update call TutorialEnd.
        _tutorialSteps[_currentStep].GameObject.SetActive(false);
        _updateTutorial = true;
        ++_currentStep;
        _currentStepInteraction = 0;
    }

    /// <summary>
    /// With zero validations the step counts as validated on the first call. Example with three
    /// interactions: at index 0 or 1 a validated interaction advances to and shows the next one,
    /// and at index 2 a validated one starts the timer and hides the dialog.
    /// </summary>
    public void OnValidation()
    {
        if (_currentStep >= _tutorialSteps.Count)
        {
            return;
        }
        
        bool validated = true;
        
        foreach (UIBaseTurorialValidation step in _tutorialSteps[_currentStep].StepValidations)
        {
            if (!step.Validated)
            {
                validated = false;
                break;
            }
        }

        if (validated)
        {
            _stepCompleted = true;
            _allInteractionsDoneTime = float.MaxValue;
            TutorialData.SetTutorialFocus(gameObject);
        }
        else if (_tutorialSteps[_currentStep].StepInteractions.Count - 1 > _currentStepInteraction)
        {
            if (_tutorialSteps[_currentStep].StepInteractions[_currentStepInteraction].Validated)
            {
                ++_currentStepInteraction;
                SetInteraction(_tutorialSteps[_currentStep].StepInteractions[_currentStepInteraction]);
            }
        }
        else if (_tutorialSteps[_currentStep].StepInteractions.Count > _currentStepInteraction && _tutorialSteps[_currentStep].StepInteractions[_currentStepInteraction].Validated)
        {
             _allInteractionsDoneTime = Time.time;
            _uiTutorialDialog.EnableDialog(false, false);
            TutorialData.SetTutorialFocus(gameObject);
        }
    }

    private void SetInteraction(UIBaseTurorialInteraction interaction)
    {
        // SetFocus runs before SetTutorialDisplay so its rect decides whether the dialog
        // highlights an area or is hidden.
        Rect focus = interaction.SetFocus();
        interaction.SetTutorialDisplay(_uiTutorialDialog);

        if (focus != TutorialData.NO_AREA)
        {
            // A Wait condition makes the dialog block input around the focus area.
            bool blockInteraction = interaction.ConditionType == UIBaseTurorialInteraction.UIValidation.Wait;
            bool showArrow = interaction.ShowHintArrow;
            _uiTutorialDialog.SetTutorialDisplay(interaction, focus, blockInteraction, showArrow, interaction.OffsetAsAbsolute);
        }
        else
        {
            // With no focus area, the interaction is timed from now and the dialog is hidden.
            interaction.SetTimeStarted(Time.time);
            _uiTutorialDialog.Skipped = false;
            _uiTutorialDialog.EnableDialog(false,false);
        }
    }

    public void AddIntroSteps(UITutorial introSteps)
    {
        // Intro steps are renamed "_Intro1", "_Intro2" and so on and moved under this object; they
        // become steps only when GetTutorialSteps next reads the children.
        int i = 1;
        foreach (TutorialStep tutorialStep in introSteps.TutorialSteps)
        {
            tutorialStep.GameObject.name = "_Intro" + i;
            tutorialStep.GameObject.transform.parent = transform;
            tutorialStep.GameObject.SetActive(true);
            ++i;
        }
    }

    public void GetTutorialSteps()
    {
        _tutorialSteps.Clear();
        // Returns this transform and every active descendant, so nested objects also become steps,
        // and a component on a nested object is listed under both its parent step and its own
        // step.
        Transform[] childTransforms = GetComponentsInChildren<Transform>();

        foreach (var child in childTransforms)
        {
            if (child == transform)
            {
                continue;
            }

            var step = new TutorialStep();
            step.Name = child.name;
            step.GameObject = child.gameObject;
            step.StepEntryTasks.AddRange(child.GetComponentsInChildren<UIBaseTurorialEntryTask>());
            step.StepValidations.AddRange(child.GetComponentsInChildren<UIBaseTurorialValidation>());
            step.StepInteractions.AddRange(child.GetComponentsInChildren<UIBaseTurorialInteraction>());
            _tutorialSteps.Add(step);
            // Each step stays hidden until Update activates it as the current step.
            child.gameObject.SetActive(false);
        }

        // Order follows names with string.CompareTo, so "Step01" runs before "Step02" whatever the
        // hierarchy order.
        _tutorialSteps.Sort(delegate (TutorialStep a, TutorialStep b)
        {
            return a.Name.CompareTo(b.Name);
        });

        if (!TutorialData.TutorialFocus.Contains(gameObject))
        {
            gameObject.SetActive(false);
        }
        else
        {
            StartTutorial();
        }
    }

    private void OnDisable()
    {
        // _tutorialStarted is false when GetTutorialSteps hides an unfocused tutorial, so that
        // hiding does not abort anything.
        if (_tutorialStarted && !Completed)
        {
            GameFlow.TutorialManager.AbortTutorial(string.Format("Tutorial object has been destroyed before completion"));
        }
    }

    /// <summary>
    /// Holds one step's object and the entry tasks, validations and interactions found under it.
    /// </summary>
    public class TutorialStep
    {
        public string Name;

        public GameObject GameObject;

        public List<UIBaseTurorialEntryTask> StepEntryTasks = new List<UIBaseTurorialEntryTask>();

        public List<UIBaseTurorialValidation> StepValidations = new List<UIBaseTurorialValidation>();

        public List<UIBaseTurorialInteraction> StepInteractions = new List<UIBaseTurorialInteraction>();
    }
}

/*
 * Animates a UIBaseComponent's window rectangle and sends text through SendMessage. The animations
 * are timed presses, bursts of presses, a pop, a parabolic bounce, random number or list rolls, a
 * counting progression, a small pixel bounce and a flipbook of background textures. Start captures
 * the rectangle through Init and sets the first deadlines. Update runs each enabled animation
 * every frame while the component is displayed and playing. Step-based animations share one
 * counter, and the rolls and progression hand over to the pixel bounce when done. PlayAnimation
 * toggles playing from outside.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("UI/Utilities/Animation")]
public class UIAnimation : MonoBehaviour
{
    //Callback related
    [SerializeField]
    private bool _playFlipBookAnimationOnce = false;
    /// <summary>
    /// Receives FunctionCBName with the rolled or counted text; Init falls back to the component's
    /// own GameObject when this is empty.
    /// </summary>
    public GameObject GameObjectToCB;

    //Main params
    private UIBaseComponent _uiAssociatedComponent; //Automatically detected;
    /// <summary>
    /// Window rectangle captured by Init; every animation computes from it and restores to it.
    /// </summary>
    private float _width = 0;
    private float _height = 0;
    private float _x = 0;
    private float _y = 0;
    /// <summary>
    /// Absolute Time.time deadlines: the next press, the release of the current press, and the next
    /// press of a burst.
    /// </summary>
    private float _timeBetween = 0;
    private float _timePressed = 0;
    private float _timeMultiBetween = 0;
    private float _timeAnimationStart = 0;
    private float _timeAnimationStartSFX = 0;
    private float _timeAnimationRollChange = 0;
    /// <summary>
    /// Presses done in the current burst; the burst ends once this exceeds MultiPressCount.
    /// </summary>
    private int _indexMultiPress = 0;
    /// <summary>
    /// Gates Update together with the flipbook. Pop and pixel bounce clear it when they finish,
    /// which halts every animation except the flipbook.
    /// </summary>
    private bool _isPlaying = false;
    /// <summary>
    /// Single step counter shared by the roll, list roll, progression, pixel bounce and pop, so
    /// running two of them at once interleaves their steps; it is back at 0 after each finishes.
    /// </summary>
    private int _currentStep = 0;
    private int _currentProgressionValue = 0;
    private float _timerFlipBook = 0;
    private int _indexFlipBook = 0;
    /// <summary>
    /// Bounds for integer Random.Range, whose upper bound is excluded.
    /// </summary>
    private int _minRoll = 1;
    private int _maxRoll = 9;

    //Additional main params
    public float TimeBetween = 1;
    public float TimePressed = 0.2f;
    /// <summary>
    /// When above zero, the press, pop and burst animations use this percent of the size and ignore
    /// Pixel.
    /// </summary>
    public int Pourcentage = 15;
    public float TimeBetweenMulti = 0.16f;
    public int MultiPressCount = 2;
    public float Pixel = 0;

    //Animation param (Enabled if true)
    public bool AnimationPress = false;
    public bool AnimationPop = false;
    public bool AnimationRoll = false;
    public bool AnimationProgress = false;
    public bool AnimationRollList = false;
    public bool AnimationPixelBounce = false;
    public bool ResetWindowParamsOnPlay = false;
    public bool MultiPress = false;

    //Bounce param
    public bool Bounce = false;
    public bool BounceFromStart = false;
    /// <summary>
    /// Hops per series; each later hop in a series is lower and shorter.
    /// </summary>
    public int BounceTime = 3;
    public float YDistance = 30;
    public float DeltaTime = 0.75f;
    public float TimeBetweenBounces = 1.0f;
    public string UISoundNameToPlay = string.Empty;
    /// <summary>
    /// Time into the current hop; negative while waiting between series.
    /// </summary>
    private float _time = 0f;
    private float _yDistance = 0;
    private float _deltaTime = 0;
    /// <summary>
    /// Hops left in the series; the first series starts at 3 whatever BounceTime is, later series
    /// start at BounceTime.
    /// </summary>
    private int _state = 3;

    //Roll param
    public float RollLength = 2.5f;
    /// <summary>
    /// Final value shown by the number roll, and the index into the list for the list roll.
    /// </summary>
    public int RollNumber;

    //Progression param
    public float ProgressionLength = 2.5f;
    /// <summary>
    /// The progression counts from ProgressionEndNumber − ProgressionIncrement up to
    /// ProgressionEndNumber over ProgressionLength seconds.
    /// </summary>
    public int ProgressionEndNumber;
    public int ProgressionIncrement;

    //List animation
    private List<string> _list = new List<string>();

    //FlipBook
    public float TimeBetweenFlip = 0.5f;
    public Texture2D[] FlipBookTexture = new Texture2D[0];

    //Function callback
    public string FunctionCBName = "SetText";

    /// <summary>
    /// Resizes the array of Texture
    /// used by the flipbook animation
    /// </summary>
    /// <param name="size">Size.</param>
    public void SetFlipBookSize(int size)
    {
        //Re-sized otherwise
        if(FlipBookTexture.Length != size)
            FlipBookTexture = new Texture2D[size];
    }

    /// <summary>
    /// Sets the texture to index
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="texture">Texture.</param>
    public void SetFlipBookTexture(int index, Texture2D texture)
    {
        // Out-of-range indexes are ignored.
        if (index >= 0 && index < FlipBookTexture.Length)
        {
            FlipBookTexture[index] = texture;

            // The frame on screen is refreshed at once; this uses the component found by Init, so
            // Start must have run.
            if (_indexFlipBook == index)
                _uiAssociatedComponent.ChangeNormalBackground(FlipBookTexture[_indexFlipBook]);
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // Init must come first, because everything after it uses the captured component and
        // rectangle.
        Init();

        // These deadlines use the inspector TimePressed, before the burst setting below replaces
        // it.
        _timeBetween = Time.time + TimeBetween + TimePressed;
        _timePressed = Time.time + TimePressed;
        _timeMultiBetween = Time.time + TimeBetweenMulti;

        // _state is still 3 here. Example: DeltaTime 0.75, YDistance 30 and BounceTime 3 give a
        // first hop of 0.5625 s rising 30.
        _deltaTime = DeltaTime / (BounceTime + 1) * _state;
        _yDistance = YDistance / (BounceTime) * _state;
        _state = 3;

        //Takes into account the multi press
        if(MultiPress)
            TimePressed = TimeBetweenMulti / 3f;

        // Roll, list roll, progression and pixel bounce are not counted, so they need
        // PlayAnimation(true) unless a flipbook keeps Update running.
        _isPlaying = BounceFromStart || AnimationPress || MultiPress || AnimationPop || FlipBookTexture.Length > 0; //If contain any animation, play the animation by default

        //Enabled bounce from start if setted in inspector
        if(BounceFromStart)
            Bounce = BounceFromStart;
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    private void Init()
    {
        _uiAssociatedComponent = GetComponent<UIBaseComponent>();
        // Requires a UIBaseComponent on this GameObject.
        GameObjectToCB = (GameObjectToCB == null) ? _uiAssociatedComponent.gameObject : GameObjectToCB;

        // PlayAnimation calls Init again when ResetWindowParamsOnPlay is set, so the rest state
        // follows a moved or resized window.
        _width = _uiAssociatedComponent.RenderWindow.WindowParams.width;
        _height = _uiAssociatedComponent.RenderWindow.WindowParams.height;
        _x = _uiAssociatedComponent.RenderWindow.WindowParams.x;
        _y = _uiAssociatedComponent.RenderWindow.WindowParams.y;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // Order matters: roll and progression run before the pixel bounce, so the bounce they
        // enable starts in the same frame. The list roll runs after it, so its bounce starts the
        // next frame.
        if (_uiAssociatedComponent.GetDisplay() && _uiAssociatedComponent.enabled && (_isPlaying || FlipBookTexture.Length > 0)) //Update when active
        {
            if (AnimationPress)
                ComputeAnimationPress();

            if (MultiPress)
                ComputeAnimationMultiPress();

            if (Bounce)
                ComputeAnimationBounce();

            if (AnimationPop)
                ComputeAnimationPop();

            if (AnimationRoll)
                ComputeAnimationRoll();

            if (AnimationProgress)
                ComputeAnimationProgress();

            if (AnimationPixelBounce)
                ComputeAnimationPixelBounce();

            if (AnimationRollList)
                ComputeAnimationRollList();

            if (FlipBookTexture.Length > 0)
                ComputeFlipBookAnimation();
        }
    }

    /// <summary>
    /// Sets the list.
    /// </summary>
    /// <param name="list">List.</param>
    public void SetList(List<string> list)
    {
        // Keeps the caller's list itself, so later changes to it show up in the list roll.
        _list = list;
    }

    /// <summary>
    /// Stops the roll animation and immediatly grabs
    /// the correct value
    /// </summary>
    public void StopRollAnimation()
    {
        // The next frame of the roll, list roll or progression shows the final value. The counter
        // is shared, so this also moves a running pop or pixel bounce.
        _currentStep = 2;
    }

    /// <summary>
    /// Sets the list.
    /// </summary>
    /// <param name="arrayList">Array list.</param>
    public void SetList(string[] arrayList)
    {
        // Copies the array, unlike the list overload.
        List<string> newList = new List<string>();

        foreach (string str in arrayList)
            newList.Add(str);

        _list = newList;
    }

    /// <summary>
    /// Resets the flip book time.
    /// Call it when you want to force the
    /// reset of the flipbook
    /// </summary>
    public void ResetFlipBookTime()
    {
        // Shows frame 0 for one full interval.
        _timerFlipBook = Time.time + TimeBetweenFlip;
        _indexFlipBook = 0;
    }

    /// <summary>
    /// Computes the flip book animation.
    /// Animation that using a flipbook
    /// </summary>
    private void ComputeFlipBookAnimation()
    {
        //Update
        if (_timerFlipBook < Time.time)
        {
            // The timer starts at 0, so unless ResetFlipBookTime was called, the first Update
            // moves straight to frame 1.
            _indexFlipBook++;

            //Loop the "animation"
            if (_indexFlipBook >= FlipBookTexture.Length && _playFlipBookAnimationOnce)
            {
                // In play-once mode, the last frame is followed by frame 0 and the component is
                // disabled, which stops Update and every other animation here.
                _indexFlipBook = 0;
                _uiAssociatedComponent.ChangeNormalBackground(FlipBookTexture[_indexFlipBook]);

                //Disable this behaviour, Animation is over
                enabled = false;
                return;
            }
            else if (_indexFlipBook >= FlipBookTexture.Length)
                _indexFlipBook = 0;

            _timerFlipBook = Time.time + TimeBetweenFlip;
            _uiAssociatedComponent.ChangeNormalBackground(FlipBookTexture[_indexFlipBook]);
        }
    }

    /// <summary>
    /// Computes the animation pressed.
    /// </summary>
    private void ComputeAnimationPress()
    {
        //Pourcentage is bigger than 0, use it instead
        if (Pourcentage > 0)
        {
            // One cycle shrinks at _timeBetween and restores at _timePressed, then pushes
            // _timePressed past the next press. Example: TimeBetween 1, TimePressed 0.2 gives 0.2
            // s shrunk, then 1 s normal.
            if (Time.time >= _timeBetween)
            {
                //Update value to print
                _timeBetween = Time.time + TimeBetween + TimePressed;
                _timePressed = Time.time + TimePressed;
                // The shrink stays centered: width 200 at 15 percent becomes 170, and x moves
                // right by 15.
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width - _width * Pourcentage/100;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height - _height * Pourcentage/100;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - (_uiAssociatedComponent.RenderWindow.WindowParams.width - _width) / 2f;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - (_uiAssociatedComponent.RenderWindow.WindowParams.height - _height) / 2f;
            }
            else if (Time.time >= _timePressed)
            {
                _timePressed = Time.time + TimeBetween + TimePressed;
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }//Use pixel otherwise
        else if(Pixel > 0)
        {
            if (Time.time >= _timeBetween)
            {
                //Update value to print
                _timeBetween = Time.time + TimeBetween + TimePressed;
                _timePressed = Time.time + TimePressed;
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width - Pixel;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height - Pixel;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - Pixel/2f;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - Pixel/2f;
            }
            else if (Time.time >= _timePressed)
            {
                _timePressed = Time.time + TimeBetween + TimePressed;
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }
    }

    /// <summary>
    /// Rolls the list.
    /// Rolls the with a give list instead
    /// of using parameters
    /// </summary>
    private void ComputeAnimationRollList()
    {
        // Step 0 sets up, step 1 rolls until RollLength passes, and step 2 shows the chosen entry
        // and hands over to the pixel bounce.
        if (_currentStep == 0)
        {
            _timeAnimationStart = Time.time;
            _timeAnimationStartSFX = Time.time;
            _timeAnimationRollChange = Time.time;
            int maxVal = _list.Count;
            _minRoll = 0;
            _maxRoll = maxVal-1;
            _currentStep = 1;
        }
        else if (_currentStep == 1)
        {
            //Time between numbers
            if (Time.time - _timeAnimationRollChange > 0.07f)
            {
                // A new random entry is sent at most every 0.07 s, and a roll sound plays every
                // 0.1 s.
                GameObjectToCB.SendMessage(FunctionCBName, _list[UnityEngine.Random.Range(_minRoll, _maxRoll)], SendMessageOptions.DontRequireReceiver);
                _timeAnimationRollChange = Time.time;
            }

            //Time between sounds
            if (Time.time - _timeAnimationStartSFX > 0.1f)
            {
                GameFlow.HUDWindow.PlayUISound("OnRoll");
                _timeAnimationStartSFX = Time.time;
            }

            //End animation
            if(Time.time - _timeAnimationStart > RollLength)
            {
                _currentStep = 2;
            }
        }
        else if(_currentStep == 2)
        {
            //Reset
            _currentStep = 0;
            // RollNumber is used as an index here, so it must lie within the list.
            GameObjectToCB.SendMessage(FunctionCBName, _list[RollNumber], SendMessageOptions.DontRequireReceiver);
            AnimationPixelBounce = true;
            AnimationRollList = false;
            GameFlow.HUDWindow.PlayUISound("OnRollDone");
        }
    }

    /// <summary>
    /// Computes the animation roll.
    /// </summary>
    private void ComputeAnimationRoll()
    {
        if (_currentStep == 0)
        {
            _timeAnimationStart = Time.time;
            _timeAnimationStartSFX = Time.time;

            string minStr = string.Empty;
            string maxStr = string.Empty;
            // Gives numbers with as many digits as RollNumber: 42 gives Random.Range(11, 99).
            int numberLength = RollNumber.ToString().Length;
            minStr = minStr.PadRight(numberLength, '1');
            maxStr = maxStr.PadRight(numberLength, '9');

            _minRoll = int.Parse(minStr);
            _maxRoll = int.Parse(maxStr);
            _currentStep = 1;
        }
        else if (_currentStep == 1)
        {
            // Unlike the list roll, a new number is sent every frame.
            GameObjectToCB.SendMessage(FunctionCBName, UnityEngine.Random.Range(_minRoll, _maxRoll).ToString(), SendMessageOptions.DontRequireReceiver);

            //Time between sounds
            if (Time.time - _timeAnimationStartSFX > 0.1f)
            {
                GameFlow.HUDWindow.PlayUISound("OnRoll");
                _timeAnimationStartSFX = Time.time;
            }

            if (Time.time - _timeAnimationStart > RollLength)
            {
                _currentStep = 2;
            }
        }
        else if (_currentStep == 2)
        {
            _currentStep = 0;
            GameObjectToCB.SendMessage(FunctionCBName, RollNumber.ToString(), SendMessageOptions.DontRequireReceiver);
            AnimationPixelBounce = true;
            AnimationRoll = false;
            GameFlow.HUDWindow.PlayUISound("OnRollDone");
        }
    }

    /// <summary>
    /// Computes the animation progress.
    /// </summary>
    private void ComputeAnimationProgress()
    {
        if (_currentStep == 0)
        {
            _timeAnimationStart = Time.time;
            _currentStep = 1;
        }
        else if (_currentStep == 1)
        {
            // The remaining increment falls linearly to 0. Example: increment 100, end 500, length
            // 2.5 s; at 1.25 s the remainder is 50, so 450 is sent.
            int currentIncrementUsed = (int)((1 - (Time.time - _timeAnimationStart) / ProgressionLength) * ProgressionIncrement);
            currentIncrementUsed = Mathf.Clamp(currentIncrementUsed, 0, ProgressionIncrement);

            // Text and sound go out only when the value changes.
            if (_currentProgressionValue != currentIncrementUsed)
            {
                GameObjectToCB.SendMessage(FunctionCBName, (ProgressionEndNumber - currentIncrementUsed).ToString(), SendMessageOptions.DontRequireReceiver);
                GameFlow.HUDWindow.PlayUISound("OnRoll");
                _currentProgressionValue = currentIncrementUsed;
            }

            // The clamp holds the remainder at 0 past the end, so this is met on the first frame
            // after ProgressionLength.
            if (Time.time - _timeAnimationStart > ProgressionLength && currentIncrementUsed <= 0)
            {
                _currentStep = 2;
            }
        }
        else if (_currentStep == 2)
        {
            _currentStep = 0;
            GameObjectToCB.SendMessage(FunctionCBName, ProgressionEndNumber.ToString(), SendMessageOptions.DontRequireReceiver);
            AnimationPixelBounce = true;
            AnimationProgress = false;

            // Reset so the next run compares against 0 again.
            _currentProgressionValue = 0;

            GameFlow.HUDWindow.PlayUISound("OnRollDone");
        }
    }

    /// <summary>
    /// Computes the animation pixel bounce.
    /// </summary>
    private void ComputeAnimationPixelBounce()
    {
        // Three frames: y + Pixel/2, then y − Pixel/2, then rest, after which playing stops; with
        // Pixel at 0 it does nothing.
        if (Pixel > 0)
        {
            if (_currentStep == 0)
            {
                _currentStep = 1;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y + Pixel/2f;
            }
            else if (_currentStep == 1)
            {
                _currentStep = 2;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - Pixel / 2f;
            }
            else if (_currentStep == 2)
            {
                _currentStep = 0;
                _isPlaying = false;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }
    }

    /// <summary>
    /// Computes the animation Pop.
    /// Grows the window with either
    /// Percentage if Percentage > 0
    /// Pixel otherwise
    /// </summary>
    private void ComputeAnimationPop()
    {
        // Three frames: shrink, grow, then restore, after which playing stops. Example: width 200
        // at 15 percent gives 170, 230, then 200, each centered.
        if (Pourcentage > 0)
        {
            if (_currentStep == 0)
            {
                _currentStep = 1;

                //Update render params
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width - _width * Pourcentage / 100;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height - _height * Pourcentage / 100;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - (_uiAssociatedComponent.RenderWindow.WindowParams.width - _width) / 2f;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - (_uiAssociatedComponent.RenderWindow.WindowParams.height - _height) / 2f;
            }
            else if (_currentStep == 1)
            {
                _currentStep = 2;

                 //Update render params
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width + _width * Pourcentage / 100;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height + _height * Pourcentage / 100;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - (_uiAssociatedComponent.RenderWindow.WindowParams.width - _width) / 2f;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - (_uiAssociatedComponent.RenderWindow.WindowParams.height - _height) / 2f;
            }
            else if (_currentStep == 2)
            {
                _currentStep = 0;
                _isPlaying = false;

                 //Reset render params
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }
        else if (Pixel > 0)
        {
            // The Pixel variant shrinks and then grows by Pixel, shifting x and y by half of it so
            // each size stays centered.
            if (_currentStep == 0)
            {
                _currentStep = 1;

                //Update render params
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width - Pixel;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height - Pixel;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x + Pixel/2f;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y + Pixel/2f;
            }
            else if (_currentStep == 1)
            {
                _currentStep = 2;

                //Update render params
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width + Pixel;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height + Pixel;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - Pixel / 2f;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - Pixel / 2f;
            }
            else if (_currentStep == 2)
            {
                _currentStep = 0;
                _isPlaying = false;

                //Reset render params
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }
    }

    /// <summary>
    /// Computes the animation multi press.
    /// </summary>
    private void ComputeAnimationMultiPress()
    {
        //Pourcentage is bigger than 0, use it instead
        if (Pourcentage > 0)
        {
            // A burst presses every TimeBetweenMulti until the index exceeds MultiPressCount,
            // giving MultiPressCount + 1 presses, then waits TimeBetween + TimePressed. Example: a
            // count of 2 gives 3 presses.
            if (Time.time >= _timeMultiBetween)
            {
                if (_indexMultiPress > MultiPressCount)
                {
                    _timeMultiBetween = Time.time + TimeBetween + TimePressed;
                    _indexMultiPress = 0;
                }
                else
                {
                    _indexMultiPress++;

                    //Update value to print
                    _timePressed = Time.time + TimePressed;
                    _timeMultiBetween = Time.time + TimeBetweenMulti;
                    _uiAssociatedComponent.RenderWindow.WindowParams.width = _width - _width * Pourcentage / 100;
                    _uiAssociatedComponent.RenderWindow.WindowParams.height = _height - _height * Pourcentage / 100;
                    _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - (_uiAssociatedComponent.RenderWindow.WindowParams.width - _width) / 2f;
                    _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - (_uiAssociatedComponent.RenderWindow.WindowParams.height - _height) / 2f;
                }
            }
            else if (Time.time >= _timePressed)
            {
                // Release comes TimePressed after each press; Start sets TimePressed to a third of
                // TimeBetweenMulti so the release falls between presses.
                _timePressed = Time.time + TimeBetween + TimePressed;
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }//Use pixel otherwise
        else if (Pixel > 0)
        {
            if (Time.time >= _timeMultiBetween)
            {
                if (_indexMultiPress > MultiPressCount)
                {
                    _timeMultiBetween = Time.time + TimeBetween + TimePressed;
                    _indexMultiPress = 0;
                }
                else
                {
                    _indexMultiPress++;

                    //Update value to print
                    _timePressed = Time.time + TimePressed;
                    _timeMultiBetween = Time.time + TimeBetweenMulti;
                    _uiAssociatedComponent.RenderWindow.WindowParams.width = _width - Pixel;
                    _uiAssociatedComponent.RenderWindow.WindowParams.height = _height - Pixel;
                    _uiAssociatedComponent.RenderWindow.WindowParams.x = _x - Pixel / 2f;
                    _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - Pixel / 2f;
                }
            }
            else if (Time.time >= _timePressed)
            {
                _timePressed = Time.time + TimeBetween + TimePressed;
                _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
                _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
                _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
        }
    }

    /// <summary>
    /// Resets to the basic parameters
    /// </summary>
    public void ResetAnimation()
    {
        // Only acts while Bounce is set.
        if (Bounce)
        {
            // While playing, this calls back into ResetAnimation. That inner call finds _isPlaying
            // already false, so the switch does nothing and the recursion stops after one level.
            SwitchBoucingIsPlaying(false);

            _uiAssociatedComponent.RenderWindow.WindowParams.width = _width;
            _uiAssociatedComponent.RenderWindow.WindowParams.height = _height;
            _uiAssociatedComponent.RenderWindow.WindowParams.x = _x;
            _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;

            _timeBetween = Time.time + TimeBetween + TimePressed;
            _timePressed = Time.time + TimePressed;
            _timeMultiBetween = Time.time + TimeBetweenMulti;

            if (MultiPress)
                TimePressed = TimeBetweenMulti / 3f;

            _indexMultiPress = 0;
            // Restarts the current hop from its beginning; the hop count and hop size keep their
            // values.
            _time = 0;
        }
    }

    /// <summary>
    /// Play the animation.
    /// PlayButtonSFX SFX when Bounce, play after each cycle
    /// </summary>
    /// <param name="play">If set to <c>true</c> play.</param>
    public void PlayAnimation(bool play)
    {
        // Re-captures the rest rectangle from the window's current parameters.
        if (ResetWindowParamsOnPlay)
            Init();

        // The switch runs before playing is set, so it sees the change: it places the window at
        // rest on play and resets it on stop.
        if (Bounce)
            SwitchBoucingIsPlaying(play);

        // For everything but the bounce, this alone starts or pauses the animations gated in
        // Update.
        _isPlaying = play;
    }

    /// <summary>
    /// Computes the animation bounce.
    /// </summary>
    private void ComputeAnimationBounce()
    {
        _time += Time.deltaTime;

        //May need a cooldown before playing
        if (_time >= 0)
        {
            // True on the first frame of each hop, because _time was just reset to 0 or just
            // crossed it, so the sound plays once per hop.
            if (_time <= Time.deltaTime)
                GameFlow.HUDWindow.PlayUISound(UISoundNameToPlay);

            //Y = -((height/(duration/2)^2)*((x-duration/2)^2))+height
                var distance = -(_yDistance / (_deltaTime / 2f * (_deltaTime / 2f))) * ((_time - _deltaTime / 2f) * (_time - _deltaTime / 2f)) + _yDistance;
                // The parabola is 0 at the start and end of the hop and peaks at _yDistance
                // halfway. Example: height 30 at the midpoint gives 30, so y sits 30 below rest.
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y - distance;

            // The next hop uses one less state: with DeltaTime 0.75, YDistance 30 and BounceTime
            // 3, hops run 0.5625 s/30, 0.375 s/20, 0.1875 s/10, then pause for TimeBetweenBounces.
            if (_time > _deltaTime)
            {
                _time = 0;

                _state--;

                if (_state <= 0)
                {
                    _state = BounceTime;
                    _time = -TimeBetweenBounces; //Wait before restarting
                }

                _deltaTime = DeltaTime / (BounceTime + 1) * _state;
                _yDistance = YDistance / (BounceTime) * _state;
            }
        }
    }

    /// <summary>
    /// Switchs the boucing is playing.
    /// Enabled or disable boucing
    /// </summary>
    /// <param name="play">If set to <c>true</c> play.</param>
    private void SwitchBoucingIsPlaying(bool play)
    {
        // Acts only on a change, which lets ResetAnimation call it while stopping without looping.
        if (_isPlaying != play)
        {
            _isPlaying = play;

            if (play)
            {
                //Set to correct position
                _uiAssociatedComponent.RenderWindow.WindowParams.y = _y;
            }
            else
            {
                ResetAnimation();
            }
        }
    }
}

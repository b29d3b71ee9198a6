/*
 * Shows a floating key prompt on the HUD above a point in the world. Callers add or remove
 * requests through DisplayKey, keyed by a requester object. Each frame, Update takes the most
 * recently added request, applies its key artwork through SetKey, projects its transform into an
 * 800x600 virtual screen, and fades the container in or out. LockDisplay lets any number of owners
 * hide the prompt for as long as at least one lock is held. Start builds the key-to-texture map
 * and finds the child labels that Update and OnChangeLevel depend on.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/UIInteractionKey")]

public class UIInteractionKey : MonoBehaviour
{
    /// <summary>
    /// Added after the y value is flipped to top-down coordinates, so the prompt sits 50 virtual
    /// pixels below the projected point.
    /// </summary>
    private const float DEFAULT_Y_OFFSET = 50f;

    /// <summary>
    /// Holds one entry per requester: the transform to follow, an offset added to its world
    /// position, and the key whose artwork is shown.
    /// </summary>
    public class KeyRequest
    {
        public object Requester;
        public Transform InteractionJoint;
        public Vector2 InteractionOffset = Vector2.zero;
        public KeyCode InteractionKey = KeyCode.RightControl;

        public KeyRequest(object requester, Transform interactionJoint, Vector2 interactionOffset, KeyCode interactionKey)
        {
            Requester = requester;
            InteractionJoint = interactionJoint;
            InteractionOffset = interactionOffset;
            InteractionKey = interactionKey;
        }
    }

    /// <summary>
    /// _display records whether any request existed on the last check, and a change in it starts a
    /// fade; _updateFade stays true while alpha is strictly between 0 and 1.
    /// </summary>
    private bool _display = false;
    private bool _inNewbZone = false;
    private bool _updateFade = false;

    /// <summary>
    /// Seconds for a full fade; at a deltaTime of 0.016, alpha moves by 0.032 per frame.
    /// </summary>
    private float _fadeDuration = 0.5f;

    private UIContainer _interactionKeyContainer = null;
    private UILabel _pressIndicatorLabel = null;
    private UILabel _interactionKeyLabel = null;
    private UIAnimation _uiKeyAnimation = null;
    private UIAnimation _uiIndicatorAnimation = null;

    public Texture2D[] KeyAnimationTextures_B;
    public Texture2D[] KeyAnimationTextures_C;
    public Texture2D[] KeyAnimationTextures_M;
    public Texture2D[] KeyAnimationTextures_N;
    public Texture2D[] KeyAnimationTextures_V;

    public Texture2D[] KeyAnimationTextures_Down;
    public Texture2D[] KeyAnimationTextures_Up;
    public Texture2D[] KeyAnimationTextures_Left;
    public Texture2D[] KeyAnimationTextures_Right;

    public Texture2D[] KeyAnimationTextures_Enter;
    public Texture2D[] KeyAnimationTextures_Space;
    public Texture2D[] KeyAnimationTextures_Space_Animated;

    public Texture2D[] KeyAnimationTextures_5;
    public Texture2D[] KeyAnimationTextures_4;
    public Texture2D[] KeyAnimationTextures_3;
    public Texture2D[] KeyAnimationTextures_2;
    public Texture2D[] KeyAnimationTextures_1;

    public Texture2D[] KeyAnimationTextures_F1;
    public Texture2D[] KeyAnimationTextures_F2;

    public Texture2D[] KeyAnimationTextures_Ctrl;
    public Texture2D[] KeyAnimationTextures_MacCtrl;
    public Texture2D[] KeyAnimationTextures_Alt;
    public Texture2D[] KeyAnimationTextures_MacAlt;
    public Texture2D[] KeyAnimationTextures_X;
    public Texture2D[] KeyAnimationTextures_P;

    public Texture2D[] KeyAnimationTextures_Double_Left_Arrow;
    public Texture2D[] KeyAnimationTextures_Double_Right_Arrow;
    public Texture2D[] KeyAnimationTextures_Down_Plus_Right_Arrow;
    public Texture2D[] KeyAnimationTextures_Down_Plus_Left_Arrow;

    public Texture2D[] KeyAnimationTextures_Shift;

    /// <summary>
    /// Starts at the KeyCode default, so the first mapped key always passes SetKey's change test.
    /// </summary>
    private KeyCode _currentKeyCode;

    /// <summary>
    /// Kept in insertion order, and only the last entry is shown; updating an existing requester
    /// leaves its place in the list unchanged.
    /// </summary>
    private List<KeyRequest> _keyRequest = new List<KeyRequest>();
    /// <summary>
    /// Distinct lock owners; the prompt is locked while this list is non-empty.
    /// </summary>
    private List<object> _lockRequest = new List<object>();
    private bool _locked = false;

    private Dictionary<KeyCode, Texture2D[]> _animationTextureMappings;

    /// <summary>
    /// Keeps the prefab's flip interval so SetKey can restore it after the faster SysReq animation.
    /// </summary>
    private float _prefabTimeBetweenFlip = 0f;

    void Start()
    {
        // SetKey reads frames 0 to 2 of each mapped array, so every array used here needs at least
        // three textures; a key with no entry is ignored and the previous artwork stays.
        _animationTextureMappings = new Dictionary<KeyCode, Texture2D[]>();

        _animationTextureMappings[KeyCode.B] = KeyAnimationTextures_B;
        _animationTextureMappings[KeyCode.C] = KeyAnimationTextures_C;
        _animationTextureMappings[KeyCode.M] = KeyAnimationTextures_M;
        _animationTextureMappings[KeyCode.N] = KeyAnimationTextures_N;
        _animationTextureMappings[KeyCode.V] = KeyAnimationTextures_V;

        _animationTextureMappings[KeyCode.DownArrow] = KeyAnimationTextures_Down;
        _animationTextureMappings[KeyCode.UpArrow] = KeyAnimationTextures_Up;
        _animationTextureMappings[KeyCode.LeftArrow] = KeyAnimationTextures_Left;
        _animationTextureMappings[KeyCode.RightArrow] = KeyAnimationTextures_Right;

        _animationTextureMappings[KeyCode.Return] = KeyAnimationTextures_Enter;
        _animationTextureMappings[KeyCode.Space] = KeyAnimationTextures_Space;
        // SysReq is used as the code for the animated space artwork, which SetKey plays as three
        // frames at a faster rate.
        _animationTextureMappings[KeyCode.SysReq] = KeyAnimationTextures_Space_Animated;

        _animationTextureMappings[KeyCode.Alpha5] = KeyAnimationTextures_5;
        _animationTextureMappings[KeyCode.Alpha4] = KeyAnimationTextures_4;
        _animationTextureMappings[KeyCode.Alpha3] = KeyAnimationTextures_3;
        _animationTextureMappings[KeyCode.Alpha2] = KeyAnimationTextures_2;
        _animationTextureMappings[KeyCode.Alpha1] = KeyAnimationTextures_1;

        _animationTextureMappings[KeyCode.F1] = KeyAnimationTextures_F1;
        _animationTextureMappings[KeyCode.F2] = KeyAnimationTextures_F2;

        _animationTextureMappings[KeyCode.X] = KeyAnimationTextures_X;
        _animationTextureMappings[KeyCode.P] = KeyAnimationTextures_P;

        _animationTextureMappings[KeyCode.LeftBracket] = KeyAnimationTextures_Double_Left_Arrow;
        _animationTextureMappings[KeyCode.RightBracket] = KeyAnimationTextures_Double_Right_Arrow;
        // Greater and Less stand for the combined down-plus-arrow artwork.
        _animationTextureMappings[KeyCode.Greater] = KeyAnimationTextures_Down_Plus_Right_Arrow;
        _animationTextureMappings[KeyCode.Less] = KeyAnimationTextures_Down_Plus_Left_Arrow;

        _animationTextureMappings[KeyCode.RightAlt] = KeyAnimationTextures_Alt;
        _animationTextureMappings[KeyCode.LeftAlt] = KeyAnimationTextures_Alt;

        _animationTextureMappings[KeyCode.RightShift] = KeyAnimationTextures_Shift;
        _animationTextureMappings[KeyCode.LeftShift] = KeyAnimationTextures_Shift;

        // On platforms other than Windows, RightControl (the default key) shows the X artwork; on
        // Windows it shows the Ctrl artwork.
        if (System.Environment.OSVersion.Platform != System.PlatformID.Win32Windows && System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
        {
            _animationTextureMappings[KeyCode.RightControl] = _animationTextureMappings[KeyCode.X];
        }
        else
        {
            _animationTextureMappings[KeyCode.RightControl] = KeyAnimationTextures_Ctrl;
        }

        _interactionKeyContainer = GetComponent<UIContainer>();
		// Starts fully transparent; the fade in Update raises alpha from here.
		_interactionKeyContainer.SetAlpha(0f);

        // Requires children named "Key" and "PressKey" that carry UILabel and UIAnimation
        // components.
        _interactionKeyLabel = transform.FindChild("Key").GetComponent<UILabel>();
        _uiKeyAnimation = _interactionKeyLabel.GetComponent<UIAnimation>();

        _pressIndicatorLabel = transform.FindChild("PressKey").GetComponent<UILabel>();
        _uiIndicatorAnimation = _pressIndicatorLabel.GetComponent<UIAnimation>();


        _prefabTimeBetweenFlip = _uiKeyAnimation.TimeBetweenFlip;

		// Removed again in OnApplicationQuit.
		GameFlow.OnChangeLevel += OnChangeLevel;
    }

    void Update()
    {
        // Acts only when the lock state differs from whether any lock is held. Locking hides the
        // prompt at once with no fade, while unlocking starts a fade back in.
        if (_locked != _lockRequest.Count > 0)
        {
            _locked = !_locked;

            if (_locked)
            {
                _interactionKeyContainer.SetAlpha(0f);
                _interactionKeyContainer.SetDisplay(false);
            }
            else
            {
                _updateFade = true;
            }
        }

        if (_keyRequest.Count > 0)
        {
            // Earlier requests stay queued and show again once later ones are removed.
            KeyRequest keyRequest = _keyRequest[_keyRequest.Count - 1];

            if (!_locked && GameFlow.Player != null && GameFlow.SceneCamera != null && keyRequest.InteractionJoint != null)
            {
                // Positions the prompt only when the joint lies further along z than the camera.
                if (GameFlow.SceneCamera.transform.position.z < keyRequest.InteractionJoint.position.z)
                {
                    UpdateData(keyRequest);

                    Vector3 interactionKenPos = keyRequest.InteractionJoint.position + (Vector3)keyRequest.InteractionOffset;
                    Vector3 screenPos = GameFlow.SceneCamera.WorldToScreenPoint(interactionKenPos);

                    // Scales pixels into the 800x600 virtual screen; for example, x = 800 on a
                    // 1600-wide screen becomes 400.
                    screenPos.x = screenPos.x * (800.0f / Screen.width);
                    screenPos.y = screenPos.y * (600.0f / Screen.height);

                    // Shifts left by half the container width so the prompt is centred on the
                    // point.
                    screenPos.x -= (_interactionKeyContainer.RenderWindow.WindowParams.width / 2f);

                    // Flips the bottom-origin y to top-origin and offsets it by half the container
                    // height. For example, y = 300 and height = 100 give 600 - (300 - 50) + 50 =
                    // 400.
                    screenPos.y = 600 - ((screenPos.y - (_interactionKeyContainer.RenderWindow.WindowParams.height / 2f))) + DEFAULT_Y_OFFSET;

                    //if the press indicator is displayed (in newbzone), then don't shift up to compensate for its missing height
                    if (!_inNewbZone)
                    {
                        // Outside the newb zone, moves the prompt up by the key label's y offset.
                        screenPos.y -= _interactionKeyLabel.RenderWindow.WindowParams.y;
                    }

                    // Keeps the container's bottom edge inside the 600-high virtual screen.
                    screenPos.y = Mathf.Min(screenPos.y, 600 - _interactionKeyContainer.RenderWindow.WindowParams.height);

                    _interactionKeyContainer.SetPosition(screenPos.x, screenPos.y);
                }
            }
        }

        // The fade direction depends only on whether requests exist; locking is handled separately
        // above.
        if (_display != _keyRequest.Count > 0)
        {
            _display = _keyRequest.Count > 0;
            _updateFade = true;
        }

        if (_updateFade)
        {
            float alpha = 0f;

            // For example, alpha 0.5 with deltaTime 0.1 and requests present gives 0.5 + 0.2 =
            // 0.7.
            alpha = _interactionKeyContainer.GetAlpha() + ((Time.deltaTime / _fadeDuration) * (_keyRequest.Count > 0 ? 1f : -1f));

            // Stops fading once alpha reaches either end; the last step may land at or beyond 0 or
            // 1.
            _updateFade = alpha < 1f && alpha > 0f;

            if (alpha <= 0f)
            {
                _interactionKeyContainer.SetDisplay(false);
            }

            _interactionKeyContainer.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// Runs every frame for the visible request, but SetKey does work only when the key changes.
    /// </summary>
    private void UpdateData(KeyRequest keyRequest)
    {
        SetKey(keyRequest.InteractionKey);

        _interactionKeyContainer.SetDisplay(true);
    }

    private void SetKey(KeyCode interactionKey)
    {
        // Skips the rebuild when the key is unchanged or has no artwork, leaving the current
        // textures in place.
        if (interactionKey != _currentKeyCode && _animationTextureMappings.ContainsKey(interactionKey))
        {
            _currentKeyCode = interactionKey;

            _interactionKeyContainer.RenderWindow.WindowParams.width = _animationTextureMappings[interactionKey][0].width;
            // This expression always gives 0, so the container's x is set to 0.
            _interactionKeyContainer.RenderWindow.WindowParams.x = (_interactionKeyContainer.RenderWindow.WindowParams.width * 0.5f) - (_interactionKeyContainer.RenderWindow.WindowParams.width * 0.5f);
            // Centres the press indicator horizontally within the container width.
            _pressIndicatorLabel.RenderWindow.WindowParams.x = (_interactionKeyContainer.RenderWindow.WindowParams.width / 2f) - (_pressIndicatorLabel.RenderWindow.WindowParams.width / 2f);
            _interactionKeyLabel.RenderWindow.WindowParams.width = _animationTextureMappings[interactionKey][0].width;
            _interactionKeyLabel.ChangeNormalBackground(_animationTextureMappings[interactionKey][0]);

            // The animated space key loops frames 0, 1, 2 at 2.5 times the prefab rate; for
            // example, an interval of 0.2 becomes 0.08.
            if (_currentKeyCode == KeyCode.SysReq)
            {
                _uiKeyAnimation.SetFlipBookSize(3);
                _uiKeyAnimation.SetFlipBookTexture(0, _animationTextureMappings[interactionKey][0]);
                _uiKeyAnimation.SetFlipBookTexture(1, _animationTextureMappings[interactionKey][1]);
                _uiKeyAnimation.SetFlipBookTexture(2, _animationTextureMappings[interactionKey][2]);
                _uiKeyAnimation.TimeBetweenFlip = _prefabTimeBetweenFlip / 2.5f;
            }
            else
            {
                // Other keys play 0, 1, 2, 1 at the prefab interval, so the key looks pressed and
                // then released.
                _uiKeyAnimation.SetFlipBookSize(4);
                _uiKeyAnimation.SetFlipBookTexture(0, _animationTextureMappings[interactionKey][0]);
                _uiKeyAnimation.SetFlipBookTexture(1, _animationTextureMappings[interactionKey][1]);
                _uiKeyAnimation.SetFlipBookTexture(2, _animationTextureMappings[interactionKey][2]);
                _uiKeyAnimation.SetFlipBookTexture(3, _animationTextureMappings[interactionKey][1]);
                _uiKeyAnimation.TimeBetweenFlip = _prefabTimeBetweenFlip;
            }

            // Restarts both animations so the new key begins on its first frame.
            _uiKeyAnimation.ResetFlipBookTime();
            _uiIndicatorAnimation.ResetFlipBookTime();
        }
    }

    /// <summary>
    /// Each owner is counted once: a repeated lock is ignored and unlocking an unknown owner does
    /// nothing. The change takes effect on the next Update.
    /// </summary>
    public void LockDisplay(bool lockDisplay, object lockRequester)
    {
        if (lockDisplay && !_lockRequest.Contains(lockRequester))
        {
            _lockRequest.Add(lockRequester);
        }
        else if (!lockDisplay && _lockRequest.Contains(lockRequester))
        {
            _lockRequest.Remove(lockRequester);
        }
    }

    /// <summary>
    /// A request with no transform still counts toward the fade, but Update never positions it or
    /// applies its key.
    /// </summary>
    public void DisplayKey(bool display, object requester)
    {
        DisplayKey(display, requester, null);
    }

    public void DisplayKey(bool display, object requester, Transform interactionLocation)
    {
        // Vector3.zero converts implicitly to a zero Vector2 offset.
        DisplayKey(display, requester, interactionLocation, Vector3.zero);
    }

    public void DisplayKey(bool display, object requester, Transform interactionLocation, Vector2 interactionOffset)
    {
        DisplayKey(display, requester, KeyCode.RightControl, interactionLocation, interactionOffset);
    }

    public void DisplayKey(bool display, object requester, KeyCode key, Transform interactionLocation, Vector2 interactionOffset)
    {
        // Matches requesters by reference.
        KeyRequest keyRequest = _keyRequest.Find(delegate(KeyRequest kr)
        {
            return kr.Requester == requester;
        });

        if (display)
        {
            if (keyRequest == null)
            {
                _keyRequest.Add(new KeyRequest(requester, interactionLocation, interactionOffset, key));
            }
            else
            {
                // Updating in place does not move this request to the top of the list.
                keyRequest.InteractionKey = key;
                keyRequest.InteractionJoint = interactionLocation;
                keyRequest.InteractionOffset = interactionOffset;
            }
        }
        else if (keyRequest != null)
        {
            _keyRequest.Remove(keyRequest);
        }
    }

    /// <summary>
    /// Returns true when the requester has a request whose key equals the top request's key,
    /// including when another requester is on top with the same key.
    /// </summary>
    public bool RequestedKeyDisplayed(object obj)
    {
        KeyRequest keyRequestRequester = _keyRequest.Find(delegate(KeyRequest keyRequest)
        {
            return keyRequest.Requester == obj;
        });

        return (keyRequestRequester != null) && (_keyRequest[_keyRequest.Count - 1].InteractionKey == keyRequestRequester.InteractionKey);
    }

	public void OnChangeLevel()
	{
		// Clears all requests and locks, so nothing from the previous level stays shown or locked.
		_keyRequest.Clear();
        _lockRequest.Clear();
        _interactionKeyContainer.SetAlpha(0);
        // The press indicator label is shown only when the level name, in lower case, contains
        // "newbzonenew".
        _inNewbZone = GameFlow.InfoLevel.Name.ToLower().Contains("newbzonenew");
        _pressIndicatorLabel.SetDisplay( _inNewbZone );
	}

	private void OnApplicationQuit()
	{
		GameFlow.OnChangeLevel -= OnChangeLevel;
	}

	/// <summary>
	/// Builds a string of "name key/" for each request whose requester is a MonoBehaviour; other
	/// requesters are left out.
	/// </summary>
	public string GetRequests()
	{
		string returnValue = string.Empty;

		foreach(KeyRequest request in _keyRequest)
		{
			if(request.Requester != null && request.Requester is MonoBehaviour)
			{
				returnValue += (request.Requester as MonoBehaviour).name + " " + request.InteractionKey + "/";
			}
		}

		return returnValue;
	}
}

/*
 * Shows or hides an object's renderer and shadow projector depending on whether it is on the
 * avatar's plane, within quality-setting limits. The owner runs PreparePlaneChangeHandler as a
 * coroutine. That waits for the avatar, subscribes to plane-change and quality-change events, then
 * sets the first visibility. Each event reruns SetInitialVisibility, which hides or shows the
 * renderer. The owner's per-frame Update call drives the shadow projector, and OnDisable removes
 * the event handlers.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Utility that handles the visibility of non-avatar objects who wants to know if they are in the same Plane as the Avatar.
/// Useful for shadow or visibility enabling
/// 
/// @ingroup GameClient
/// </summary>
public class PlaneChangeVisibilityHandler
{
    #region enum
    public enum PlaneVisibilityState
    {
        UnInitialized,
        Hidden,
        Shown,
    }
    #endregion // enum

    #region members

    /// <summary>
    /// Largest z distance, in world units, at which the object still counts as being on the
    /// avatar's plane.
    /// </summary>
    static float TOLERANCE = 10.0f;

    private PlaneVisibilityState _currentVisibilityState;
    private GameObject _gameObject;
    private Renderer _meshRenderer;
    private Projector _shadowProjector;

    private GameFlow.GameQualitySettings _visibilityQualityLevelRequired;
    private GameFlow.GameQualitySettings _shadowQualityLevelRequired;

    private bool _shadowRendererIndependant;
    private bool _forcedHideShadow;
    /// <summary>
    /// Renderer state that Show restores. It is recorded at construction and again by each Hide.
    /// </summary>
    private bool _meshVisibilityBackup = true;

    /// <summary>
    /// Stays -1 until SetInitialVisibility records the avatar plane's z.
    /// </summary>
    private float _lastAvatar_z = -1;

    #endregion // members

    #region functions

    public PlaneChangeVisibilityHandler(GameObject go, GameFlow.GameQualitySettings visibilityQualityLevelRequired, GameFlow.GameQualitySettings shadowQualityLevelRequired, bool shadowRendererIndependant)
    {
        _visibilityQualityLevelRequired = visibilityQualityLevelRequired;
        _shadowQualityLevelRequired = shadowQualityLevelRequired;
        _shadowRendererIndependant = shadowRendererIndependant;
        _gameObject = go;
        // Uses the object's own renderer if it has one, otherwise the first renderer found among
        // its children.
        _meshRenderer = go.renderer == null ? go.GetComponentInChildren<Renderer>() : go.renderer;
        if (_meshRenderer)
        {
            _meshVisibilityBackup = _meshRenderer.enabled;
        }
        _shadowProjector = go.GetComponentInChildren<Projector>();
    }

    public IEnumerator PreparePlaneChangeHandler()
    {
        // A slave still at the origin is treated as not placed yet.
        while (GameFlow.Slave == null || GameFlow.Slave.transform.position == Vector3.zero)
        {
            yield return null;
        }
        GameFlow.OnChangePlane += new GameFlow.OnChangePlaneHandler(OnChangePlane);
        GameFlow.OnQualitySettingsChange += new GameFlow.OnQualitySettingsChangeHandler(OnQualitySettingsChange);
        SetInitialVisibility();
    }

    public void OnDisable()
    {
        // A new delegate for the same instance and method is equal to the one that was added, so
        // this removes it.
        GameFlow.OnChangePlane -= new GameFlow.OnChangePlaneHandler(OnChangePlane);
        GameFlow.OnQualitySettingsChange -= new GameFlow.OnQualitySettingsChangeHandler(OnQualitySettingsChange);
    }

    public void OnQualitySettingsChange()
    {
        SetInitialVisibility();
    }

    public void OnChangePlane(int planeDepth)
    {
        SetInitialVisibility();
    }

    /// <summary>
    /// @cond
    /// </summary>
    public void Update()
    {
        if (_shadowProjector != null && GameFlow.Player != null && !_forcedHideShadow)
        {
            bool showShadow = true;
            // Unless the shadow is independent, it is shown only when the mesh renderer exists and
            // is enabled.
            if (!_shadowRendererIndependant)
            {
                if (!_meshRenderer)
                {
                    showShadow = false;
                }
                else
                {
                    if (!_meshRenderer.enabled)
                    {
                        showShadow = false;
                    }
                }
            }

            if (showShadow && !IsAvatarPlaneDifferent())
            {
                float dist = (GameFlow.Player.transform.position - _gameObject.transform.position).sqrMagnitude;
                // Squared distance, so the shadow shows within about 14.1 units of the player.
                if (dist <= 200f)
                {
                    if (GameFlow.CurrentGameQualitySettings >= _shadowQualityLevelRequired)
                    {
                        _shadowProjector.enabled = true;
                    }
                    else
                    {
                        _shadowProjector.enabled = false;
                    }

                    // Returning here skips the line that turns the projector off.
                    return;
                }
            }
            _shadowProjector.enabled = false;

        }
    }

    public void SetInitialVisibility()
    {
        try
        {
            if (GameFlow.Slave != null && GameFlow.PlayerStatus != null && _gameObject != null)
            {
                // The avatar's z comes from the plane offset table for its front or back plane,
                // not from the avatar's own position.
                float avatarZ = LEData.PlaneOffsets[GameFlow.PlayerStatus.IsOnBackPlane() ? LEData.Plane1Id : LEData.Plane0Id];
                _lastAvatar_z = avatarZ;
                // Hidden only when the object is on another plane and quality is below the level
                // needed; otherwise it is shown.
                if (IsAvatarPlaneDifferent() && GameFlow.CurrentGameQualitySettings < _visibilityQualityLevelRequired)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("SetInitialVisibility Error with object: '" + _gameObject.name + "' " + e.Message + e.StackTrace, _gameObject);
        }
    }

    private bool IsAvatarPlaneDifferent()
    {
        return System.Math.Abs(_lastAvatar_z - _gameObject.transform.position.z) > TOLERANCE;
    }

    private void Hide()
    {
        // Skipping a second Hide keeps the backup from being overwritten with the already-disabled
        // state.
        if (_currentVisibilityState == PlaneVisibilityState.Hidden)
            return;

        _currentVisibilityState = PlaneVisibilityState.Hidden;

        if (_meshRenderer)
        {
            _meshVisibilityBackup = _meshRenderer.enabled;
            _meshRenderer.enabled = false;
        }
    }

    /// <summary>
    /// @cond
    /// </summary>
    private void Show()
    {
        _currentVisibilityState = PlaneVisibilityState.Shown;

        if (_meshRenderer)
        {
            if (_meshVisibilityBackup)
            {
                AvatarController avatarController = _gameObject.GetComponent<AvatarController>();
                if (avatarController != null)
                {
                    // An avatar whose visual rendering is deactivated stays hidden even when the
                    // backup says to show it.
                    _meshVisibilityBackup = !avatarController.DeactivateVisualRendering;
                }
            }
            _meshRenderer.enabled = _meshVisibilityBackup;
        }
    }

    /// <summary>
    /// Show applies this value; the next Hide replaces it with the renderer's state at that moment.
    /// </summary>
    public void SetVisibilityBackup(bool newValue)
    {
        _meshVisibilityBackup = newValue;
    }

    public void ForceHideShadow(bool newValue)
    {
        // A true value turns the shadow off right away. While it stays set, Update leaves the
        // projector alone.
        if (_shadowProjector != null && GameFlow.Player != null && newValue)
        {
            _shadowProjector.enabled = false;
        }
        _forcedHideShadow = newValue;
    }

    #endregion // functions
}

/*
 * Moves the minigame camera through three phases driven by the monkey's state. While the monkey is
 * launched or jetpacking, the camera tracks it and widens its field of view one degree per frame
 * up to 83. When the monkey has halted, it drops to a fixed low height, shifts left once and
 * narrows to 17. Otherwise it returns to its initial height and narrows back to 37.
 * _followCamPosition carries the working position between frames, and its z is always the initial
 * z.
 */
using UnityEngine;

public class FollowCamScript : MonoBehaviour
{
    public Vector3 InitialCameraPosition;

    private Camera _followCam;
    private Vector3 _followCamPosition;
    private bool _offsetOnX;

    private static float X_POS_OFFSET = 3.42f;
    private static float GAMEOVER_Y_POS = 1f;
    private static float GAMEOVER_X_POS_OFFSET = 2f;
    private static int INITIAL_FIELD_OF_VIEW = 37;
    private static int GAMEOVER_FIELD_OF_VIEW = 17;
    private static int FIELD_OF_VIEW_WHILE_FLYING = 83;

    // Use this for initialization
	void Start () 
    {
        _followCam = GetComponent<Camera>();
        // The reset needs _followCam, so it must come after GetComponent; the working position is
        // then seeded from the initial position.
        ResetCameraPosition();

        _followCamPosition = InitialCameraPosition;
	}

    // Update is called once per frame
    void Update()
    {
        if (ShouldCameraFollowMonkey())
        {
            GameObject gameObj = MonkeyBlastManager.Instance.Monkey;

            _followCamPosition.y = gameObj.transform.position.y;

            // Widening from 37 to 83 takes 46 frames.
            if (_followCam.fieldOfView < FIELD_OF_VIEW_WHILE_FLYING)
            {
                ++_followCam.fieldOfView;
            }

            // Keeps the camera 3.42 units ahead of the monkey on x.
            _followCamPosition.x = gameObj.transform.position.x + X_POS_OFFSET;
            transform.position = _followCamPosition;
        }
        else
        {
            int targetFOV = INITIAL_FIELD_OF_VIEW;

            if (ShouldCameraZoomInForGameOver())
            {
                targetFOV = GAMEOVER_FIELD_OF_VIEW;
                _followCamPosition.y = GAMEOVER_Y_POS;
                // _offsetOnX lets the 2-unit shift apply once per halt; any non-halted frame
                // re-arms it.
                if(_offsetOnX)
                {
                    _followCamPosition.x -= GAMEOVER_X_POS_OFFSET;
                    _offsetOnX = false;
                }
            }
            else
            {
                _followCamPosition.y = InitialCameraPosition.y;
                _offsetOnX = true;
            }

            // The position is written only while the view is still narrowing; narrowing from 83 to
            // 17 takes 66 frames, after which the camera stays put.
            if (_followCam.fieldOfView > targetFOV)
            {
                _followCam.fieldOfView--;
                transform.position = _followCamPosition;
            }
        }
    }

    public void ResetCameraPosition()
    {
        _followCam.fieldOfView = INITIAL_FIELD_OF_VIEW;
        transform.position = InitialCameraPosition;
    }

    private bool ShouldCameraFollowMonkey()
    {
        if (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState() != null)
        {
            // Exact type match, so subclasses of these states don't count.
            if ((MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState()).GetType() == typeof(StateMonkeyLaunched) ||
                (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState()).GetType() == typeof(StateMonkeyJetpackActivate))
            {
                return true;
            }
        }

        return false;
    }

    private bool ShouldCameraZoomInForGameOver()
    {
        if (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState() != null &&
                (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState()).GetType() == typeof(StateMonkeyHalted))
        {
            return true;
        }

        return false;
    }
}

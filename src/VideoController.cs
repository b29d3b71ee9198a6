/*
 * Plays a full-screen movie taken from this object's material, with its sound on the required
 * AudioSource. The first Update that finds an audio component runs Init, which grabs the
 * MovieTexture and deactivates the object. Once QueueVideo has loaded the clip, Play runs when P
 * is pressed, when the curtain timer set by CurtainUp runs out, or when a caller invokes it. Play
 * mutes music, effects and voice, hides the HUD and blocks input under this component's identity;
 * VideoComplete undoes all of this once the play timer expires or Q is pressed.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class VideoController : MonoBehaviour 
{
	private MovieTexture movie;
    private bool _queueVideo;
    private bool _stageVideo;
    private float _curtainTimer;
    private float _playTimer;

    private int _stage = -1;


    private bool firstTime = true;

	private void Awake () 
	{
	
	}

	// Use this for initialization
	private void Start () 
	{
		GameFlow.VideoController = this;
	}

    private void OnDestroy()
    {
        GameFlow.VideoController = null;
    }
	
	// Update is called once per frame
	private void Update () 
	{
		if(firstTime && audio != null)
		{
			Init();
		}

        bool videoCompleted = false;

        // Handle Player States
        if (_playTimer > 0)
        {
            _playTimer -= Time.deltaTime;

            if (_playTimer <= 0)
            {
                videoCompleted = true;
            }
        }

        if(videoCompleted)
        {
            VideoComplete();
        }


        if (_queueVideo && Input.GetKeyDown(KeyCode.P))
        {
            Play();
        }

        // Override
        if (Input.GetKeyDown(KeyCode.Q) && _playTimer > 0)
        {
            _playTimer = 0;
            VideoComplete();
        }
        else if (Input.GetKeyDown(KeyCode.Q))
        {
            renderer.enabled = false;
            gameObject.active = false;

            GameFlow.MusicOff = false;
            GameFlow.SFXOff = false;
            GameFlow.VOOff = false;
            GameFlow.FireMusicOffChanged();
            GameFlow.FireSFXOffChanged();
            GameFlow.FireVOOffChanged();
        }

        if (_queueVideo && _curtainTimer > 0)
        {
            _curtainTimer -= Time.deltaTime;
            if(_curtainTimer <= 0)
            {
                _curtainTimer = 0;
                Play();
            }
        }
	}

		
	private void Init()
	{
        movie = renderer.material.mainTexture as MovieTexture;

        if (movie != null)
        {
            renderer.enabled = false;
        }

		firstTime = false;

        gameObject.active = false;
    }
	
	public void QueueVideo()
	{
        _queueVideo = true;
        audio.clip = movie.audioClip;
	}

    private void VideoComplete()
    {
        movie.Stop();
        audio.Stop();

        renderer.enabled = false;
        gameObject.active = false;

        GameFlow.HUDWindow.ShowHUD(true);
        GameFlow.CameraManager.GetFollowCam().ResumeParticles();

        GameFlow.NewbZoneMusicOff = true;
        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.enabled = !GameFlow.NewbZoneMusicOff;
        }

        GameFlow.MusicOff = false;
        GameFlow.SFXOff = false;
        GameFlow.VOOff = false;
        GameFlow.FireMusicOffChanged();
        GameFlow.FireSFXOffChanged();
        GameFlow.FireVOOffChanged();

        // Must use the same requester as Play's BlockInput(true, this), since the block list
        // removes by that object.
        GameFlow.InputController.BlockInput(false, this);

        // Removes only this component, not the GameObject; OnDestroy then clears
        // GameFlow.VideoController.
        Destroy(this);
    }

    public void CurtainUp(float time)
    {
        _curtainTimer = time;
    }

    public void Play()
    {
        if (_queueVideo && movie != null)
        {
            _queueVideo = false;

            GameFlow.CameraManager.GetFollowCam().SuspendParticles();

            audio.Play();
            movie.Play();

            // Half a second is added past the movie length, so a 30 s movie counts down from 30.5
            // in Update before VideoComplete runs.
            _playTimer = movie.duration + 0.5f;

            renderer.enabled = true;
            // Stretches the quad to the screen: a 640x360 movie on a 1280x720 screen gives a scale
            // of (2, 1, 2), with Y left at 1.
            Vector3 lScale = new Vector3((float)Screen.width / movie.width, 1, (float)Screen.height / movie.height);
            gameObject.active = true;
            gameObject.transform.localScale = lScale;

            GameFlow.MusicOff = true;
            GameFlow.SFXOff = true;
            GameFlow.VOOff = true;
            GameFlow.FireMusicOffChanged();
            GameFlow.FireSFXOffChanged();
            GameFlow.FireVOOffChanged();

            GameFlow.HUDWindow.ShowHUD(false);

            GameFlow.InputController.BlockInput(true, this);
        }
    }
}

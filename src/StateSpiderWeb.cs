/*
 * Runs the state in which the avatar is caught in a spider web. In stops movement, turns gravity
 * off, starts the web clip and shows a key prompt. Execute turns gravity back on after
 * NoGravityTime and plays a shake on each fresh jump press. On the seventh press it asks the
 * character handler to remove the web effect. Out restores gravity, hides the prompt and flashes
 * the avatar for the invincibility duration.
 */
using UnityEngine;

    [RequireComponent(typeof (StateMachine))]
    [AddComponentMenu("Characters/States/Core/SpiderWeb")]
    public class StateSpiderWeb : State
    {
        public string AnimationWeb;
        public string AnimationWebShake;

        private InputController _inputController;
        private AvatarController _avatarController;
        private AnimationController _animationController;
        private int _outJumps;
        /// <summary>
        /// True only on a frame where a jump press was read; Execute resets it every frame.
        /// </summary>
        private bool _hasShaked;
        private float _startTime;

        /// <summary>
        /// Seconds, measured on Clock.time from In, before gravity is turned back on.
        /// </summary>
        public float NoGravityTime = 0.5f;

        public bool HasShaked
        {
            get { return _hasShaked; }
        }

        public void Start()
        {
            _inputController = GetComponent <InputController>();
            _avatarController = GetComponent <AvatarController>();
            _animationController = GetComponent<AnimationController>();
            
            AddAnims();
        }

        public override void In()
        {
            _avatarController.AvatarPhys.VelocityX = 0;
            _avatarController.AvatarPhys.VelocityY = 0;
            _avatarController.AvatarPhys.IsGravityEnabled = false;
            _animationController.CrossFade("web", 0.1f);
            _outJumps = 0; 
            _startTime = Clock.time;
            GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, KeyCode.SysReq,_avatarController.transform, Vector2.zero);
            
            
        }

        public override void Execute()
        {
            if (_avatarController.AvatarPhys.IsGravityEnabled == false && (Clock.time-_startTime)> NoGravityTime)
                _avatarController.AvatarPhys.IsGravityEnabled = true;
            _hasShaked = false;
            if (_inputController.GetInputHardwareState("Jump") == InputControllerDefines.InputStatesEnum.JustBeenPressed)
            {
                _animationController.CrossFade("webshake", 0.1f);
                _hasShaked = true;
                // Pre-increment, so removal is requested on the seventh press exactly; later
                // presses count on without requesting it again.
                if (++_outJumps == 7)
                {
                    GameGlobals.CharacterHandler.RemoveSpiderWebEffect();
                }
            }

            // The shake clip plays once, so the web loop is restored after it ends.
            if (!_animationController.IsPlaying("webshake")&&!_animationController.IsPlaying("web"))
                _animationController.CrossFade("web", 0.1f );
        }

        public override void Out()
        {
            _avatarController.AvatarPhys.IsGravityEnabled = true;
            GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
            float period = 0.1f;
            // Flash count is the duration divided by the 0.1 s period, truncated; for example 1.55
            // s gives 15 flashes.
            int count = (int)(GameFlow.SlaveController.GetInvincibilityDuration() / period);
            GameFlow.SlaveController.StartFlashing(count,Color.white,new Color(1.0f,0.33f,0.33f),period,false);
            
        }

        private void AddAnims()
        {
            _animationController.AddAnim(AnimationWeb, "web", WrapMode.Loop);
            _animationController.AddAnim(AnimationWebShake, "webshake", WrapMode.Once);
        }
    }

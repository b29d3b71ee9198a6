/*
 * Runs the ledge-hanging (shimmy) state, in which the avatar hangs from a shimmy line and slides
 * sideways along it. OnTriggerEnter and OnTriggerStay record which line is touched, stamp the
 * time, and keep a short grace timer topped up; other states poll ToShimmy_Trans to decide whether
 * to enter. In lowers the colliders and starts a vertical snap to the line. Execute completes that
 * snap, drives sideways motion and animations from the D-pad, then checks the exits. When an
 * adjacent line at the same height is touched, the state re-enters itself and Out and In hand the
 * new line over without resetting physics, camera or colliders.
 */
using UnityEngine;

[RequireComponent(typeof (StateMachine))]
[AddComponentMenu("Characters/States/Core/Shimmy")]
    public class StateShimmy : State
    {
        /// <summary>
        /// Clip names that AddAnims registers under fixed keys such as "ShimmyLoop"; Execute plays
        /// only those keys.
        /// </summary>
        public string AnimationShimmyIn;
        public string AnimationShimmyIdle;
        public string AnimationShimmyIdleIn;
        public string AnimationShimmyIdleOut;
        public string AnimationShimmyLoop;

        private AnimationController _animationController;
        private AvatarController _avatarController;
        /// <summary>
        /// Line last left; OnTriggerAction compares heights against it to allow an early re-grab or
        /// to refuse a grab from a jump.
        /// </summary>
        private ShimmyLineController _prevShimmyLine;
        private ShimmyLineController _currentShimmyLine;
        /// <summary>
        /// Neighbouring line within 0.1 in height of the held one, found while shimmying;
        /// ShimmyToShimmy_Trans re-enters this state to take it over.
        /// </summary>
        private ShimmyLineController _nextShimmyLine;
        private CharacterController _characterController;
        private BoxCollider _boxCollider;
        private float _shimmyAvatarOffset;
        /// <summary>
        /// Time.time when the state was last left for a different state; a new grab within 0.5 s of
        /// it needs a line at another height.
        /// </summary>
        private float _cooldownTime;
        private float _shimmyHorizontalSpeed = 4.5f;
        /// <summary>
        /// Blend factor from 0 to 1 for the vertical snap from _fromPosY to the line's height.
        /// </summary>
        private float _interp;
        private float _fromPosY;
        private Vector3 _originalBCCenter;
        private Vector3 _originalCCCenter;
        /// <summary>
        /// Grace countdown; trigger contact with the held line refills it to 0.1, and the fall and
        /// line-swap exits wait for it to reach zero.
        /// </summary>
        private float _resetShimmyTime;
        private float _detectedShimmyTime;
        private float _detectedNextShimmyTime;

        /// <summary>
        /// Records the original collider centres before anything shifts them, so Out can restore
        /// them after In has moved them.
        /// </summary>
        public void Start()
        {
            _animationController = GetComponent<AnimationController>();
            _avatarController = GetComponent<AvatarController>();
            _characterController = GetComponent<CharacterController>();
            _boxCollider = GetComponent<BoxCollider>();
            _currentShimmyLine = null;
            _originalCCCenter = _characterController.center;
            _originalBCCenter = _boxCollider.center;

            AddAnims();
        }

        public override void In()
        {
            _avatarController.AvatarPhys.StopVelocity();
            _avatarController.AvatarPhys.IsGravityEnabled = false;
            _avatarController.AvatarPhys.IsAirFlowEnabled = false;
            GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamDefines.FollowCamModes.Focused,FollowCamDefines.FollowCamPriority.Lowest,transform, 1.0f  , this);
            _interp = 0;
            _fromPosY = transform.position.y;
            _prevShimmyLine = null;

            _resetShimmyTime = 0.1f;
            // Self-transition from ShimmyToShimmy_Trans: the line is swapped with _interp at 1, so
            // there is no height snap (lines differ by under 0.1), and the colliders stay lowered.
            if (_nextShimmyLine != null && GetSM().GetLastState() == this)
            {
                _currentShimmyLine = _nextShimmyLine;
                _interp = 1.0f;
            }
            else
            {
                // Mirrors the centre about zero and raises it by 0.25; for example a centre y of
                // 1.0 becomes -0.75, dropping the collision volumes below the pivot while hanging.
                Vector3 center = _originalCCCenter;
                center.y = -_originalCCCenter.y + 0.25f;
                _characterController.center = center;

                center = _originalBCCenter;
                center.y = -_originalBCCenter.y + 0.25f;
                _boxCollider.center = center;
            }
            _nextShimmyLine = null;
        }

        public override void Execute()
        {
            // The grace timer only counts down after the snap has finished.
            if(_resetShimmyTime>0 && _interp ==1.0f)
            {
                _resetShimmyTime -= Time.deltaTime;
            }

            float horizontalInput =  GameFlow.InputController.GetDPad().x;
            // Velocity is rebuilt from zero each frame, so with no input and no edge push the
            // avatar stays still.
            _avatarController.AvatarPhys.StopVelocity();
            
            if(_interp<1.0f)
            {
                // At a rate of 10 per second the snap takes about 0.1 s; the factor is clamped at
                // 1.
                _interp = _interp + 10.0f * Time.deltaTime;
                if (_interp > 1.0f)
                    _interp = 1.0f;

                Vector3 screenPosition = transform.position;
                // Linear blend. With _fromPosY 2, a line at y 3 and _interp 0.5, the target is 2.5
                // plus half of _shimmyAvatarOffset.
                screenPosition.y = _interp * (_currentShimmyLine.transform.position.y + _shimmyAvatarOffset) + (1.0f - _interp) * _fromPosY;

                // Converts this frame's position step into a velocity so the physics component
                // moves the avatar there; x is copied, so dPos.x is zero.
                Vector3 dPos = ( screenPosition - transform.position)/Time.deltaTime;
                _avatarController.AvatarPhys.VelocityX = dPos.x;
                _avatarController.AvatarPhys.VelocityY = dPos.y;
            }

            if (horizontalInput != 0)
            {
                _avatarController.ForceDirectionX = (int)Mathf.Sign(horizontalInput);
                // The out-then-loop pair starts only when neither clip is playing or queued, so
                // holding the pad does not restart the crossfade every frame.
                if (!_animationController.IsPlaying("ShimmyIdleOut") && !_animationController.IsPlaying("ShimmyLoop") && !_animationController.IsQueued("ShimmyLoop"))
                {
                    _animationController.CrossFade("ShimmyIdleOut", 0.15f);
                    _animationController.SetSpeed("ShimmyIdleOut", 1.0f);
                    _animationController.CrossFadeQueued("ShimmyLoop", 0.05f);
                    _animationController.SetSpeed("ShimmyLoop", 1.0f);
                }
                // Moves only once facing matches the input direction; while the avatar turns,
                // horizontal velocity stays zero.
                if (Mathf.Sign(transform.forward.x) == Mathf.Sign(_avatarController.ForceDirectionX))
                {
                    float speed = _shimmyHorizontalSpeed;
                    _avatarController.AvatarPhys.VelocityX = horizontalInput * speed;
                }
            }
            else
            {
                // With no neighbour, the avatar is pushed back from the line ends: within 1.5 of
                // the left edge it drifts right at 2, within 1.0 of the right edge it drifts left.
                if (_nextShimmyLine == null)
                { 
                   if (transform.position.x < _currentShimmyLine.GetComponent<BoxCollider>().bounds.min.x + 1.5f)
                   {
                       _avatarController.AvatarPhys.VelocityX = 2.0f;
                   }
                   else if (transform.position.x > _currentShimmyLine.GetComponent<BoxCollider>().bounds.max.x - 1.0f)
                   {
                       _avatarController.AvatarPhys.VelocityX = -2.0f;
                   }
                }

                if (!_animationController.IsPlaying("ShimmyIdle") && !_animationController.IsPlaying("ShimmyIdleIn") && !_animationController.IsQueued("ShimmyIdle"))
                {
                    _animationController.CrossFade("ShimmyIdleIn", 0.15f);
                    _animationController.SetSpeed("ShimmyIdleIn", 1.0f);
                    _animationController.CrossFadeQueued("ShimmyIdle", 0.05f);
                    _animationController.SetSpeed("ShimmyIdle", 1.0f);
                }
            }
            ShimmyToFall_Trans();
            ShimmyToJump_Trans();
            ShimmyToShimmy_Trans();
            ShimmyToHurt_Trans();
            ShimmyToKnockBack_Trans();
        }

        /// <summary>
        /// If the next state is this one (a line swap), gravity, camera and colliders stay as they
        /// are and only the line fields change.
        /// </summary>
        public override void Out()
        {
            if (GetSM().GetNextState() != this)
            {
                if(_currentShimmyLine!=null)
                {
                    _prevShimmyLine = _currentShimmyLine;
                }
                _avatarController.AvatarPhys.IsGravityEnabled = true;
                _avatarController.AvatarPhys.IsAirFlowEnabled = true;
                _cooldownTime = Time.time;
                GameFlow.CameraManager.RemoveFollowCamInfo(this);

                _characterController.center = _originalCCCenter;
                _boxCollider.center = _originalBCCenter;
            
            }
            // Cleared in both cases, so ToShimmy_Trans reports false until a trigger stores a line
            // again.
            _currentShimmyLine = null;
        }

        private void ShimmyToFall_Trans()
        {
            // Falls once the grace timer has run out and the box collider no longer overlaps the
            // held line, or at once when down is pressed.
            if ( ( _resetShimmyTime<= 0 &&  (_currentShimmyLine == null || !_boxCollider.bounds.Intersects(_currentShimmyLine.GetComponent<BoxCollider>().bounds) ) )|| GameFlow.InputController.GetDPad().y<0 )
                GetSM().ChangeState(typeof (StateFall));
        }

        private void ShimmyToShimmy_Trans()
        {
            // Accepts the neighbour only if it was seen within the last 0.1 s, so a line touched
            // earlier and then left is ignored.
            if(_resetShimmyTime <= 0 && _nextShimmyLine != null && Time.time - _detectedNextShimmyTime <0.1f)
                GetSM().ChangeState(typeof(StateShimmy));
        }

        private void ShimmyToHurt_Trans()
        {
            if (GameFlow.PlayerController.StateHurt && GameFlow.PlayerController.StateHurt.ToHurt_Trans())
                GetSM().ChangeState(typeof (StateHurt));
        }

        private void ShimmyToKnockBack_Trans()
        {
            if (GameFlow.PlayerController.StateKnockBack && GameFlow.PlayerController.StateKnockBack.ToKnockBack_Trans())
                GetSM().ChangeState(typeof(StateKnockBack));
        }

        private void ShimmyToJump_Trans()
        {
            if (GameFlow.InputController.HasBeenPressed("Jump"))
            {
                GetSM().ChangeState(typeof (StateJump));
            }
        }

        /// <summary>
        /// Polled by other states; a detection older than 0.25 s is discarded, so a stale contact
        /// cannot cause a grab.
        /// </summary>
        public bool ToShimmy_Trans()
        {
            if (Time.time > _detectedShimmyTime + 0.25f)
            {
                _currentShimmyLine = null;
                _nextShimmyLine = null;
            }
            return _currentShimmyLine != null;
        }

        /// <summary>
        /// Enter and Stay both route here, so contact is re-checked on every physics step while
        /// overlapping.
        /// </summary>
        void OnTriggerEnter(Collider hit)
        {
           OnTriggerAction(hit);
        }

        void OnTriggerStay(Collider hit)
        {
            OnTriggerAction(hit);
        }

        private void OnTriggerAction(Collider hit)
        {
            ShimmyLineController currentShimmyLine = hit.GetComponent<ShimmyLineController>();
            InvisibilityController invisibilityController = hit.GetComponent<InvisibilityController>();
            // Ignores colliders without a line component and invisible lines not yet detected;
            // holding down also suppresses every grab.
            if (currentShimmyLine == null || (invisibilityController!=null && !invisibilityController.IsDetected()))
                return;

            if(GameFlow.InputController != null)
            {
                if(GameFlow.InputController.GetDPad().y <0)
                {
                    return;
                }
            }
            // Still touching the held line while shimmying, so the grace timer is refilled.
            if (currentShimmyLine == _currentShimmyLine && GetSM().GetCurrentState()== this)
            {
                _resetShimmyTime = 0.1f;
            }
            else if (_currentShimmyLine == null && GetSM().GetCurrentState() != this &&(Time.time - _cooldownTime >= 0.5f || _prevShimmyLine!= currentShimmyLine && Mathf.Abs(_prevShimmyLine.transform.position.y - currentShimmyLine.transform.position.y) >= 0.5f) )
            {
                // From a jump, a line within 0.1 in height of the previous one is refused.
                if (!(GetSM().GetCurrentState().GetType() == typeof(StateJump) && _prevShimmyLine!=null && Mathf.Abs(currentShimmyLine.transform.position.y - _prevShimmyLine.transform.position.y) < 0.1f))
                {
                    _detectedShimmyTime = Time.time;
                    _currentShimmyLine = currentShimmyLine;
                    _resetShimmyTime = 0.1f;
                }
            }
            else if(GetSM().GetCurrentState() == this && _currentShimmyLine != currentShimmyLine)
            {
                // While shimmying, a different line at nearly the same height becomes the handover
                // target and is time-stamped.
                if (Mathf.Abs(currentShimmyLine.transform.position.y - _currentShimmyLine.transform.position.y) < 0.1f)
                {
                    _nextShimmyLine = currentShimmyLine;
                    _detectedNextShimmyTime = Time.time;
                }
            }
        }

        /// <summary>
        /// ClampForever holds the last frame of the one-shot transition clips; Loop repeats the
        /// idle and movement clips.
        /// </summary>
        private void AddAnims()
        {
            _animationController.AddAnim(AnimationShimmyIn, "ShimmyIn", WrapMode.ClampForever);
            _animationController.AddAnim(AnimationShimmyLoop, "ShimmyLoop", WrapMode.Loop);
            _animationController.AddAnim(AnimationShimmyIdleIn, "ShimmyIdleIn", WrapMode.ClampForever);
            _animationController.AddAnim(AnimationShimmyIdle, "ShimmyIdle", WrapMode.Loop);
            _animationController.AddAnim(AnimationShimmyIdleOut, "ShimmyIdleOut", WrapMode.ClampForever);
        }
    }

/*
 * Flies a projectile on a time-driven path, straight or under gravity, and ends it on a hit, at
 * the end of its lifetime, or when its effect finishes. LaunchHelper instantiates a prefab turned
 * to the velocity and launches either this component or an ExplodableController from a sync event.
 * Launch records the start time, position and speed; FixedUpdate then recomputes the position from
 * the clock and keeps the mesh at an input-delayed position. The mesh stays hidden until the
 * projectile clears its source avatar sideways. ProjectileHit notifies the object hit, may
 * explode, and destroys the projectile.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/Projectiles/ProjectileController")]
public class ProjectileController : DataComponentAccessor
{
    /// <summary>
    /// Default lifetime in seconds; replaced only for a stationary projectile launched with a
    /// positive lifetime.
    /// </summary>
    [System.NonSerialized] public float LifeTime = 120;
    public float HandJointOffsetRadius;
	public string ExplodingPrefabName;
	public string PersistentDamagePrefabName;
	public bool AlignedFX;
	public string ThrowSoundFXName;
	public string HitSoundFXName;
	public string DeflectSoundFXName;
    [MQConstant] public bool ApplyGravity;
    /// <summary>
    /// Downward acceleration used when ApplyGravity is set; not serialized, so the inspector cannot
    /// change 15.
    /// </summary>
    [System.NonSerialized] public float Gravity = 15;
    [MQConstant] public bool CreateExplosion = false;

	float _startTime;
	Vector3 _startPos;
    Vector3 _speed;
    private float projectileImpactTime = 0.6f;
	bool _launched = false;
	float _interp = 0;
	bool _interpolate = false;
    Vector3 _visualPosition;
    protected MeshRenderer _meshRenderer;
    SoundController _soundController;
    private AvatarController _avatarSource;
    private CustomAvatarController _customAvatarSource;
    ParticlesController _particleController;
    private int _projectileId;
    bool _fxPlayed = false;
    /// <summary>
    /// Shrinks from 1 to 0 after the lifetime ends and multiplies the scale read in Start.
    /// </summary>
    float _scale = 1;
    float _initialScale = 1;
    /// <summary>
    /// Sign of the source avatar's x scale, used to pick a facing-aligned effect.
    /// </summary>
    private float _direction = 1;
    public void Start()
    {
		// Reparents the projectile under the instanced folder.
		transform.parent = RoomManager.GetInstancedFolder().transform;
		
        GameFlow.Manager.ValidateKinematicRigidbody(this.gameObject);
        _meshRenderer = GetComponentInChildren<MeshRenderer>();
        if (_meshRenderer != null)
            _meshRenderer.enabled = false;
        _soundController = GetComponent<SoundController>();
        _particleController = GetComponent<ParticlesController>();

        _initialScale = transform.localScale.x;
        List<string> soundNames = new List<string>() {DeflectSoundFXName, HitSoundFXName, ThrowSoundFXName};
        if (_soundController != null)
            _soundController.AddSoundBank(soundNames);
    }

    public void FixedUpdate()
    {
        if (!_launched)
            return;

        // Plays once, only for a stationary projectile whose mesh is visible; aligned effects need
        // two or more prefabs and use the second when x scale is below 1, else the first.
        if (_speed.magnitude == 0 && !_fxPlayed && _meshRenderer != null && _meshRenderer.enabled)
        {
            _fxPlayed = true;
            ParticlesController particleController = GetComponent<ParticlesController>();
            if (particleController != null)
            {
                if (!AlignedFX)
                {
                    particleController.PlayAllParticles();
                }
                else if(particleController.PrefabParticles.Count > 1)
                {
                    particleController.PlayParticles(particleController.PrefabParticles[_direction < 1 ? 1 : 0], transform, -1, transform.position);
                }
            }
        }

        // After the lifetime the projectile stops moving and shrinks by 2 per second, so from full
        // size it is destroyed just over half a second later.
        if (Clock.time - _startTime >= LifeTime)
        {
            _scale -= 2f * Time.deltaTime;
            if (_scale < 0)
            {
                Debug.Log("Kill by LifeTime " + this.name);
                Kill();
            }
            else
            {
                this.transform.localScale = new Vector3(_initialScale * _scale, _initialScale * _scale, _initialScale * _scale);
            }
        }
        else
        {
            SetPositionBasedOnTime();

            if (_meshRenderer != null)
                _meshRenderer.transform.position = _visualPosition;
        }
    }

    void LateUpdate()
    {
        if (_launched && _meshRenderer != null)
            _meshRenderer.transform.position = _visualPosition;
    }

    private Vector3 GetPositionBasedOnTime(float time)
    {
        // Straight line: start plus elapsed time times velocity.
        Vector3 ret = _startPos + (time - _startTime) * (_speed / 1);

        if (ApplyGravity)
        {
            float dt = time - _startTime;
            // With gravity only y follows the parabola; speed.y 10, dt 1 and Gravity 15 give start
            // + 10 - 7.5 = start + 2.5.
            ret.y = _startPos.y + _speed.y * dt - 0.5f * Gravity * dt * dt;
        }

        return ret;
    }

    private void SetPositionBasedOnTime()
    {
        Vector3 newPos = GetPositionBasedOnTime(Clock.time);
        // The visual position is sampled one input delay earlier than the physical one.
        _visualPosition = GetPositionBasedOnTime(Clock.time - GameGlobals.InputDelay);

        if (_interpolate)
        {
            // Launched at a time other than now, the physical position eases from the start toward
            // the computed one over 0.2 s (5 per second) instead of jumping straight to it.
            _interp += 5f * Time.deltaTime;
            _interp = Mathf.Clamp(_interp, 0, 1);
            newPos = (1 - _interp) * _startPos + _interp * newPos;
        }

        // Checked only while hidden: a stationary projectile shows at once; with an
        // AvatarController source it shows once more than 0.75 away in x; with no source it shows
        // at once; with only a custom source it needs the same 0.75.
        if (_meshRenderer != null && _meshRenderer.enabled == false)
        {
            if (_speed.magnitude == 0)
                _meshRenderer.enabled = true;
            else if(_avatarSource != null && (Mathf.Abs(newPos.x - _avatarSource.transform.position.x) > 0.75f || _speed.magnitude == 0))
                _meshRenderer.enabled = true;
            else if(_avatarSource == null && (_customAvatarSource == null || Mathf.Abs(newPos.x - _customAvatarSource.transform.position.x) > 0.75f))
                _meshRenderer.enabled = true;
            
        }

        if (this.rigidbody != null)
            this.rigidbody.MovePosition(newPos);
        else
            transform.position = newPos;
    }

    public void ProjectileHit(ProjectileHit_SyncEvent syncEvent)
    {
        // "-1" and "0" skip the OnProjectileHit message, and "-1" also skips the explosion.
        if (syncEvent.HitGoId != "-1" && syncEvent.HitGoId != "0")
        {
            GameObject hitGo = GameFlow.GetSceneObject(syncEvent.HitGoId);
            if (hitGo != null)
                hitGo.SendMessage("OnProjectileHit", syncEvent, SendMessageOptions.DontRequireReceiver);
        }

        if(syncEvent.HitGoId != "-1")
            Explode(new Vector3(syncEvent.PosX, syncEvent.PosY, this.transform.position.z));

        if (!string.IsNullOrEmpty(HitSoundFXName) && _soundController != null)
            _soundController.PlaySound(HitSoundFXName, transform);
        // Kill runs whether or not anything was hit, so every hit event ends the projectile.
        Kill();
    }

    public void Launch(float startTime, float speedX, float speedY, AvatarController avatarSource, int projectileId, float lifeTime, bool isGrenade)
    {
        _avatarSource = avatarSource;
        LaunchProjectileFromAvatar(startTime, speedX, speedY, projectileId, lifeTime, isGrenade,false);
    }

    public void Launch(float startTime, float speedX, float speedY, CustomAvatarController avatarSource, int projectileId, float lifeTime, bool isGrenade, bool forcePlaySound)
    {
        _customAvatarSource = avatarSource;
        LaunchProjectileFromAvatar(startTime, speedX, speedY, projectileId, lifeTime, isGrenade, forcePlaySound);
    }

    void LaunchProjectileFromAvatar(float startTime, float speedX, float speedY, int projectileId, float lifeTime, bool isGrenade, bool forcePlaySound)
    {
        _projectileId = projectileId;
        _launched = true;
        // Grenade launches switch gravity and explosion on; the or-assign never clears flags
        // already set on the prefab.
        ApplyGravity |= isGrenade;
        CreateExplosion |= isGrenade;

        // Direction comes from whichever source is set, checking the AvatarController first.
        if (_avatarSource != null)
            _direction = _avatarSource.transform.localScale.x;
        else if (_customAvatarSource != null)
            _direction = _customAvatarSource.transform.localScale.x;

        if (_soundController == null)
            _soundController = GetComponent<SoundController>();

        if (_soundController && !string.IsNullOrEmpty(ThrowSoundFXName))
            _soundController.PlaySound(ThrowSoundFXName, transform, -1, false, 1f, forcePlaySound);

        _startPos = transform.position;
        _speed = new Vector3(speedX, speedY, 0);

        // Special projectiles fly until collide with walls, in their case lifetime is constant. If some projectiles are to fly from avatar, then 
        // lifetime will be calculated 
        if (_speed.magnitude == 0 && lifeTime > 0)
        {
            LifeTime = lifeTime;
        }

        _startTime = startTime;

        // Only projectiles from an AvatarController interpolate; a custom source never does.
        if (_avatarSource != null && startTime != Clock.time)
            _interpolate = true;

        // Positions the projectile at once from the launch state.
        SetPositionBasedOnTime();
    }

    public void Kill()
    {
        // The source avatar drops its record of this projectile by id; skipped for id -1.
        if (_avatarSource != null && _projectileId != -1)
        {
            _avatarSource.RemoveLaunchedProjectile(_projectileId);
        }		
		
		// Child emitters are detached and told to stop emitting before they are destroyed.
		ParticleEmitter[] emitters = transform.GetComponentsInChildren<ParticleEmitter>();
		foreach(var emitter in emitters)
        {
            emitter.transform.parent = null;
            emitter.emit = false;
            Destroy(emitter.gameObject);
        }

        Destroy(gameObject);
    }

    public void Explode(Vector3 position)
    {
        // Without a particle controller or an exploding prefab no effect plays, not even the
        // persistent damage one.
        if (!string.IsNullOrEmpty(ExplodingPrefabName) && _particleController != null)
        {
            _particleController.PlayParticles(ExplodingPrefabName, null, -1, position);
            if (!string.IsNullOrEmpty(PersistentDamagePrefabName))
                _particleController.PlayParticles(PersistentDamagePrefabName, null, -1, position);
        }
    }

    public void FxDone()
    {
        // Only stationary projectiles end when their effect finishes; moving ones end on a hit or
        // at the end of their lifetime.
        if(_speed.magnitude == 0)
        {
            Debug.Log("Kill by FX done" + this.name);
            Kill();
        }
    }

    public static GameObject LaunchHelper(AILaunchItem_SyncEvent syncEvent, float z, GameObject prefab, AvatarController avatarFrom)
    {
        if (prefab == null)
        {
            Debug.Log("Projectile was not downloaded.");
            return null;
        }

        float angle = 0;
        if (syncEvent.SpeedX != 0 || syncEvent.SpeedY != 0)
        {
            angle = Mathf.Atan2(syncEvent.SpeedY, syncEvent.SpeedX);
            // Radians to degrees plus 90: speed (0, 5) gives atan2 π/2, which is 90 degrees, plus
            // 90 for 180 degrees about z; zero speed keeps 0.
            angle = 90 + (float)(180 * angle / System.Math.PI);
        }
        Quaternion rot = Quaternion.Euler(new Vector3(0, 0, angle));

        GameObject go = (GameObject)Object.Instantiate(prefab, Vector3.zero, rot);
        ProjectileController pc = go.GetComponent<ProjectileController>();
        ExplodableController ec = go.GetComponent<ExplodableController>();
        Vector3 position = new Vector3(syncEvent.PosX, syncEvent.PosY, z);
        // Instantiated at the origin and then moved, with z from the caller.
        go.transform.position = position;

        if (pc != null)
        {
            pc.Launch(syncEvent.TriggerTime, syncEvent.SpeedX, syncEvent.SpeedY, avatarFrom, syncEvent.ProjectileId, syncEvent.LifeTime, syncEvent.isGrenade);
            if (avatarFrom != null)
            {
                // Registered under the same id that Kill later uses to remove it.
                avatarFrom.AddLaunchedProjectile(pc, syncEvent.ProjectileId);
            }
        }
        else if (ec != null)
        {
            ec.Launch(syncEvent.TriggerTime, syncEvent.LifeTime);
        }

        return go;
    }


}

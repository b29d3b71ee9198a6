/*
 * Drives a skinned swing animation from the shared Clock instead of letting it play freely. The
 * clip speed is zeroed, and each frame its time is set from the clock phase plus
 * InitialProgressRatio, so separate swings stay in step. Start waits for a skinned mesh renderer,
 * attaches a RenderController to it and records the lowest bone. IsInSwingLineBounds tests points
 * against the line from this transform to that bone.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("GameObjects/Swingers/SwingController")]
public class SwingController : DataComponentAccessor
{
    [MQ]
    public float InitialProgressRatio = 0f;
    public int AttachBoneIndex = 0;
    public Vector3 AttachOffset = Vector3.zero;

    private SkinnedMeshRenderer _skinMeshRenderer;
    private float _behaviorDuration = 0f;
    private float _behaviorStartTime = 0f;
    private int _lowestBoneIndex = 0;
    private bool _visible;

    private IEnumerator Start()
    {
        // Start polls once per frame until a child SkinnedMeshRenderer exists, so Update and the
        // bone methods need it set before they run.
        while (_skinMeshRenderer == null)
        {
            _skinMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (_skinMeshRenderer != null)
            {
                RenderController renderController = _skinMeshRenderer.gameObject.AddComponent(typeof(RenderController)) as RenderController;
                renderController.NotifyTo = gameObject;
            }

            yield return null;
        }

        // With speed zero, the clip advances only when Update sets its time.
        animation[animation.clip.name].speed = 0;
        _behaviorDuration = animation[animation.clip.name].length;
        _behaviorStartTime = GetBehaviorStartTime() + InitialProgressRatio * _behaviorDuration;

        // The lowest bone is the one with the smallest y when Start finishes; it starts at bone 0.
        for (int i = 0; i < GetNbBones(); i++)
        {
            if (GetBone(i).position.y < GetBone(_lowestBoneIndex).position.y)
            {
                _lowestBoneIndex = i;
            }
        }
    }

    private void Update()
    {
        // Animation runs while the swing is visible or the player is within a squared xy distance
        // of 500, about 22.4 units.
        bool animEnabled = _visible || (GameFlow.Player != null && (Vector2.SqrMagnitude((Vector2)GameFlow.Player.transform.position - (Vector2)transform.position) <= 500f));
        if (animation.enabled != animEnabled)
        {
            animation.enabled = animEnabled;
            // Offscreen skin updates are turned on only while animating, so a nearby but invisible
            // swing keeps its bounds current.
            _skinMeshRenderer.updateWhenOffscreen = animEnabled;
        }

        if (animation.enabled)
        {
            animation.Play();
            // The clip time is set from the shared phase, so every instance shows the same pose at
            // the same clock time.
            animation[animation.clip.name].time = GetBehaviorRatio() * animation[animation.clip.name].length;
        }
    }

    private float GetBehaviorStartTime()
    {
        if (_behaviorDuration == 0)
        {
            _behaviorDuration = 1;
        }

        // Casting to uint floors the clock to a whole number of cycles. For example, Clock.time
        // 10.5 with duration 4 gives 2 times 4, which is 8.
        return (uint)(Clock.time / _behaviorDuration) * _behaviorDuration;
    }

    private float GetBehaviorRatio()
    {
        if (_behaviorDuration == 0)
        {
            _behaviorDuration = 1;
        }

        _behaviorStartTime = GetBehaviorStartTime();
        // Continuing that example with an InitialProgressRatio of 0.5, the ratio is 2.5 divided by
        // 4 plus 0.5, which is 1.125. That wraps to 0.125 below.
        float ratio = (Clock.time - _behaviorStartTime) / _behaviorDuration + InitialProgressRatio;

        if (ratio > 1)
        {
            // A single subtraction is enough while InitialProgressRatio stays between 0 and 1.
            ratio--;
        }

        return ratio;
    }

    public int GetNbBones()
    {
        return _skinMeshRenderer.bones.Length;
    }

    public Transform GetBone(int index)
    {
        return _skinMeshRenderer.bones[index];
    }

    public bool IsInSwingLineBounds(Vector3 p)
    {
        Vector3 a = transform.position;
        Vector3 b = _skinMeshRenderer.bones[_lowestBoneIndex].position;

        // The point is projected onto the segment from a to b using x and y only. A relIntersec of
        // 0 is at a and 1 is at b.
        Vector3 c = p - a;
        Vector3 v = b - a;
        float nsq = v.x * v.x + v.y * v.y;
        float d = c.x * v.x + c.y * v.y;
        float relIntersec = d / nsq;

        float LineWidth = 0.5f;
        if ((relIntersec < 0.0f) || (relIntersec > 1.0f))
        {
            return false;
        }
        else
        {
            Vector3 intersectionPos = a + v * relIntersec;

            // The distance check uses all three axes and accepts points within 0.5 units of the
            // projected point.
            if ((intersectionPos - p).sqrMagnitude > (LineWidth * LineWidth))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    void OnBecameVisible()
    {
        // Unity calls these as the renderer enters or leaves any camera's view.
        _visible = true;
    }

    void OnBecameInvisible()
    {
        _visible = false;
    }
}

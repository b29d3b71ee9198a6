/*
 * Holds an enemy mesh and animation clips for death, idle, alert, stunned, patrol, offensive
 * patrol, shoot and outro, with no logic.
 */
using UnityEngine;

public class MetaEnemyController : MonoBehaviour {

    public Mesh EnemyMesh;
    public AnimationClip AnimationDeath;
    public AnimationClip AnimationIdle;
    public AnimationClip AnimationIdleAlert;
    public AnimationClip AnimationStunned;
    public AnimationClip AnimationPatrol;
    public AnimationClip AnimationPatrolOffensive;
    public AnimationClip AnimationShoot;
    public AnimationClip AnimationOutro;
}

/*
 * Defines the enemy kinds and a struct that bundles one enemy type with its animation, particle
 * and sound controllers.
 */
using UnityEngine;

namespace AIDefines
{
    [System.Serializable]
    public enum EnemyType
    {
        Boss,
        Invisible,
        Lava,
        Rock,
        Swamp,
        Wasp
    }

    public struct VisualControllers
    {
        public EnemyType Type;
        public AnimationController Animation;
        public ParticlesController Fx;
        public SoundController Sounds;
    }
}

/*
 * Enters the second phase: sets CurrentPhase to 1 and, on the first entry only, plays PhaseTransFX
 * at the spider's position.
 */
using UnityEngine;

public class AIStateSpiderPhase2 : AIState
{
    public string PhaseTransFX;
    private SpiderBossController _bossController;
    private bool _fxPlayed = false;
    
    // Use this for initialization
    public override void Start() 
    {
        base.Start();
        
        _bossController = GetComponent<SpiderBossController>();
    }

    public override void OnAIStateIn() 
    {
        _bossController.CurrentPhase = 1;
        
        if(!string.IsNullOrEmpty(PhaseTransFX) && !_fxPlayed)
        {
            // The flag is set before playing, so entering this state again later never replays the
            // effect.
            _fxPlayed = true;
            _particlesController.PlayParticles(PhaseTransFX, null, -1, base.transform.position);
        }
    }
}

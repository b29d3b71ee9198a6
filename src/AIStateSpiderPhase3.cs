/*
 * Enters the third phase by setting CurrentPhase to 2, and plays PhaseTransFX at the spider's
 * position the first time only.
 */
using UnityEngine;

public class AIStateSpiderPhase3 : AIState
{
    public string PhaseTransFX;
    private SpiderBossController _bossController;
    private bool fxPlayed = false;
    
    // Use this for initialization
    public override void Start() 
    {
        base.Start();
        
        _bossController = GetComponent<SpiderBossController>();
    }

    public override void OnAIStateIn() 
    {
        _bossController.CurrentPhase= 2;
        
        if(!string.IsNullOrEmpty(PhaseTransFX) && !fxPlayed)
        {
            // The flag belongs to the component, so the effect plays at most once in its lifetime.
            fxPlayed = true;
            _particlesController.PlayParticles(PhaseTransFX, null, -1, base.transform.position);
        }
    }
}

using UnityEngine;

public class AIStateSpiderPhase1 : AIState
{
    // DO NOT set mesh visibility from here - see SpiderBossController.Update
    public override void OnAIStateIn()
    {                
        // Phase index 0 makes the idle state use Durations[0].
        SpiderBossController bossCtrl = GetComponent<SpiderBossController>();
        if(bossCtrl != null)
        {
            bossCtrl.CurrentPhase = 0;
        }
    }
}

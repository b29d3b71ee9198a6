/*
 * On entry, sets the boss controller's CurrentPhase to 0 when the controller exists.
 */
using UnityEngine;

public class AIStateSpiderPhaseTeaser : AIState
{
    public override void OnAIStateIn()
    {
        SpiderBossController bossCtrl = GetComponent<SpiderBossController>();
        if(bossCtrl != null)
        {
            bossCtrl.CurrentPhase = 0;
        }
    }

}

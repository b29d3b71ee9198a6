/*
 * Enters the troll's second phase. It sets the boss controller's phase to 2 and raises the weather
 * level to 1. It drives the breath and vacuum air flows at 5.8 in opposite x directions, and plays
 * the transition effect once per component lifetime. Start resolves the air flows through the
 * AirFlowID of the breath and vacuum states on the same object.
 */
using UnityEngine;

public class AIStateTrollPhase2 : AIState
{
	public string PhaseTransFX;

	private IceTrollBossController _bossController;

	private AirFlowController _airFlowBreath;

	private AirFlowController _airFlowVacuum;

	private bool _fxPlayed;

	public override void Start()
	{
		base.Start();
		// Unlike Phase3, Start assigns no _state.
		this._bossController = base.GetComponent<IceTrollBossController>();
		this._airFlowBreath = GameFlow.GetSceneObject(base.GetComponent<AIStateTrollBreath>().AirFlowID.ToString()).GetComponent<AirFlowController>();
		this._airFlowVacuum = GameFlow.GetSceneObject(base.GetComponent<AIStateTrollVacuum>().AirFlowID.ToString()).GetComponent<AirFlowController>();
	}

	public override void In(float startTime, System.Collections.Generic.List<string> args)
	{
		base.In(startTime, args);
        this._bossController.CurrentPhase = 2;

        GameFlow.WeatherManager.ChangeWeatherLevel(1);
        //wind effect
        this._airFlowBreath.SetFlowSpeed(new Vector2(-5.8f, 0f), Vector2.zero);
		this._airFlowVacuum.SetFlowSpeed(new Vector2(5.8f, 0f), Vector2.zero);

		if (!string.IsNullOrEmpty(this.PhaseTransFX) && !this._fxPlayed)
		{
			this._fxPlayed = true;
			this._particlesController.PlayParticles(this.PhaseTransFX, null, -1, base.transform.position);
		}
	}
}

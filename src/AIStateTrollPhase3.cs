/*
 * Enters the troll's third phase. Start assigns an AI_State_TrollBase as the state and resolves
 * the boss controller and the two air flows from the breath and vacuum states' AirFlowID. In sets
 * the phase to 3 and plays the aura effect on every entry. It speeds both flows to 7 in opposite x
 * directions, plays the transition effect only the first time, and sets the weather level to 2.
 */
using UnityEngine;

public class AIStateTrollPhase3 : AIState
{
	public string AuraFX;

	public string PhaseTransFX;

	private IceTrollBossController _bossController;

	private AirFlowController _airFlowBreath;

	private AirFlowController _airFlowVacuum;

	private bool fxPlayed;

	public override void Start()
	{
		base.Start();
		this._state = new AI_State_TrollBase();
		this._bossController = base.GetComponent<IceTrollBossController>();
		this._airFlowBreath = GameFlow.GetSceneObject(base.GetComponent<AIStateTrollBreath>().AirFlowID.ToString()).GetComponent<AirFlowController>();
		this._airFlowVacuum = GameFlow.GetSceneObject(base.GetComponent<AIStateTrollVacuum>().AirFlowID.ToString()).GetComponent<AirFlowController>();
	}

	public override void In(float startTime, System.Collections.Generic.List<string> args)
	{
		base.In(startTime, args);
		this._bossController.CurrentPhase = 3;
		this._particlesController.PlayParticles(this.AuraFX, null, -1, base.transform.position);
		this._airFlowBreath.SetFlowSpeed(new Vector2(-7f, 0f), Vector2.zero);
		this._airFlowVacuum.SetFlowSpeed(new Vector2(7f, 0f), Vector2.zero);
		if (!string.IsNullOrEmpty(this.PhaseTransFX) && !this.fxPlayed)
		{
			this.fxPlayed = true;
			this._particlesController.PlayParticles(this.PhaseTransFX, null, -1, base.transform.position);
		}
		GameFlow.WeatherManager.ChangeWeatherLevel(2);
	}
}

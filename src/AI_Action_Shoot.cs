/*
 * Update is called again and again with the clock and catches up on everything due since the last
 * call. It first sets the "Shoot" animation for each round that has started, then fires each due
 * bullet through Fire. Fire writes the shot into aiData and, when services exist, spawns the
 * projectile. The counters _roundsAnimated and _bulletsFired hold the progress, so each round
 * animates once and each bullet fires once.
 */
using System;

// Fires rounds of bullets from a clock time on: each round plays "Shoot", then after delayShotAnim
// fires its bullets delayBetweenBullet apart, each turned spreadAngle further from startAngle.
public class AI_Action_Shoot
{
	private float _startTime;
	private int _nbBulletsPerRound;
	private float _startAngle;
	private float _spreadAngle;
	private int _nbRounds;
	private float _delayBetweenBullet;
	private float _delayBetweenRound;
	private float _projectileSpeed;
	private bool _spreadClockwise;
	private float _delayShotAnim;
	private bool _lobTrajectory;

	private int _roundsAnimated;
	private int _bulletsFired;

	public AI_Action_Shoot(ref AIProcessData aiData, float startTime,
	                       int nbBulletsPerRound, float startAngle, float spreadAngle,
	                       int nbRounds, float delayBetweenBullet, float delayBetweenRound,
	                       float projectileSpeed, bool spreadClockwise, float delayShotAnim,
	                       bool lobTrajectory)
	{
		_startTime = startTime;
		_nbBulletsPerRound = Math.Max(nbBulletsPerRound, 0);
		_startAngle = startAngle;
		_spreadAngle = spreadAngle;
		_nbRounds = Math.Max(nbRounds, 0);
		_delayBetweenBullet = delayBetweenBullet;
		_delayBetweenRound = delayBetweenRound;
		_projectileSpeed = projectileSpeed;
		_spreadClockwise = spreadClockwise;
		_delayShotAnim = delayShotAnim;
		_lobTrajectory = lobTrajectory;
	}

	private float RoundStartTime(int round)
	{
		// A round lasts its bullets' spacing plus delayBetweenRound. For example, start 10 with 3
		// bullets 0.2 apart and delayBetweenRound 1 puts round 1 at 10 + 1 × (1 + 2 × 0.2) = 11.4.
		return _startTime + round * (_delayBetweenRound + (_nbBulletsPerRound - 1) * _delayBetweenBullet);
	}

	public void Update(ref AIProcessData aiData, float clockTime)
	{
		while (_roundsAnimated < _nbRounds && clockTime >= RoundStartTime(_roundsAnimated))
		{
			_roundsAnimated++;
			aiData.Intern_AnimName = "Shoot";
			aiData.Intern_ForceAnimRepetition = true;
		}

		// Bullets that fell due since the last update are all fired, each at its own time.
		while (_bulletsFired < _nbBulletsPerRound * _nbRounds)
		{
			int round = _bulletsFired / _nbBulletsPerRound;
			int bullet = _bulletsFired % _nbBulletsPerRound;
			float fireTime = RoundStartTime(round) + _delayShotAnim + bullet * _delayBetweenBullet;
			if (clockTime < fireTime)
				break;

			_bulletsFired++;
			Fire(aiData, fireTime, bullet);
		}
	}

	private void Fire(AIProcessData aiData, float fireTime, int bullet)
	{
		// Clockwise subtracts the spread, so startAngle 30 with spreadAngle 15, clockwise, gives
		// bullet 2 an angle of 0 degrees. Only the horizontal speed and the horizontal shoot
		// offset are multiplied by Intern_Dir.
		float angle = _startAngle + (_spreadClockwise ? -1f : 1f) * bullet * _spreadAngle;
		double rad = angle * Math.PI / 180.0;
		float speedX = (float)Math.Cos(rad) * _projectileSpeed * aiData.Intern_Dir;
		float speedY = (float)Math.Sin(rad) * _projectileSpeed;

		aiData.Intern_FireProjectile = true;
		aiData.Intern_FireAngle = angle;
		aiData.Intern_FireSpeed = _projectileSpeed;
		aiData.Intern_FireLobTrajectory = _lobTrajectory;

		if (aiData.services != null)
		{
			// The bullet's due time is passed instead of the current clock, so bullets fired late
			// during a catch-up still start at their own time. Without services, only the aiData
			// fields are set.
			aiData.services.projectile(fireTime, speedX, speedY,
			                           aiData.Sync_PosX + aiData.Global_ShootOffsetX * aiData.Intern_Dir,
			                           aiData.Sync_PosY + aiData.Global_ShootOffsetY,
			                           aiData.Sync_PosZ, _lobTrajectory);
		}
	}
}

/*
 * Moves a unit in a straight line from one point to another over a time window, adding a half-sine
 * arc to Y. The constructor turns the unit to face the direction of travel.
 */
using System;

public class AI_Action_WaveGoTo
{
	private float _fromPosX;
	private float _fromPosY;
	private float _toPosX;
	private float _toPosY;
	private float	_initialTime;
	private float	_finalTime;
	
	private float _waveAmplitude;
	private int _waveSign;
	
	public AI_Action_WaveGoTo(ref AIProcessData aiData, 
	                          float fromPosX, float fromPosY, 
	                          float toPosX, float toPosY, 
	                          float initialTime, float finalTime, 
	                          float waveAmplitude, int waveSign)
	{
		_initialTime = initialTime;
		_finalTime = finalTime;
		_toPosX = toPosX;
		_toPosY = toPosY;
		_fromPosX = fromPosX;
		_fromPosY = fromPosY;
		_waveAmplitude = waveAmplitude;
		_waveSign = waveSign;
		
		// Facing changes only when the X positions differ, so purely vertical moves keep the
		// current facing.
		if (Math.Abs(_toPosX - _fromPosX) > 0)
			aiData.Intern_Dir = Math.Sign(_toPosX - fromPosX);
	}
	
	public void Update(ref AIProcessData aiData, float clockTime)
	{
		float ratio = 1f;
		// A zero-length window gives ratio 1, so the unit jumps straight to the target.
		if (_finalTime != _initialTime)
			ratio = (clockTime - _initialTime) / (_finalTime - _initialTime);
		
		if (ratio > 1f)
			ratio = 1f;
		else if (ratio < 0f)
			ratio = 0f;
		
		//interpolation
		float posX = (1-ratio)*_fromPosX + ratio*_toPosX;
		float posY = (1-ratio)*_fromPosY + ratio*_toPosY;
		
		//vertical wave
		float wave = _waveAmplitude * (float)Math.Sin(ratio * 3.1416f);
		// A nonzero waveSign forces the arc to that side whatever the amplitude's sign. Example:
		// amplitude -2 and sign 1 at ratio 0.5 lift Y by 2.
		if (_waveSign != 0)
			wave = _waveSign * Math.Abs(wave);
		
		posY += wave;
		
		aiData.Sync_PosX = posX;
		aiData.Sync_PosY = posY;
	}
}

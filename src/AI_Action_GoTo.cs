using System;

// Moves the AI from one point to another between two clock times, linearly or eased at both ends.
public class AI_Action_GoTo
{
	private float _fromPosX;
	private float _fromPosY;
	private float _toPosX;
	private float _toPosY;
	private float _initialTime;
	private float _finalTime;
	private bool _smoothMove;

	public AI_Action_GoTo(ref AIProcessData aiData,
	                      float fromPosX, float fromPosY,
	                      float toPosX, float toPosY,
	                      float initialTime, float finalTime,
	                      bool smoothMove)
	{
		_fromPosX = fromPosX;
		_fromPosY = fromPosY;
		_toPosX = toPosX;
		_toPosY = toPosY;
		_initialTime = initialTime;
		_finalTime = finalTime;
		_smoothMove = smoothMove;

		// A purely vertical move keeps the previous facing.
		if (Math.Abs(_toPosX - _fromPosX) > 0)
			aiData.Intern_Dir = Math.Sign(_toPosX - _fromPosX);
	}

	public void Update(ref AIProcessData aiData, float clockTime)
	{
		float ratio = 1f;
		if (_finalTime != _initialTime)
			ratio = (clockTime - _initialTime) / (_finalTime - _initialTime);

		if (ratio > 1f)
			ratio = 1f;
		else if (ratio < 0f)
			ratio = 0f;

		if (_smoothMove)
			ratio = 0.5f * ((float)Math.Sin(ratio * Math.PI - 0.5 * Math.PI) + 1.0f);

		aiData.Sync_PosX = (1 - ratio) * _fromPosX + ratio * _toPosX;
		aiData.Sync_PosY = (1 - ratio) * _fromPosY + ratio * _toPosY;
	}
}

/*
 * Moves and turns a decoration along per-axis sine waves between a minimum and maximum offset from
 * its start pose, with an optional steady spin. Start records the start pose, sets each axis's
 * starting phase and skips motions with no range or speed; Update advances the phases by elapsed
 * time and writes absolute position and Euler angles from the saved start, so nothing accumulates
 * on the transform itself.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Misc/MovingDecoration")]
public class MovingDecoration : DataComponentAccessor
{
  [MQ]
  public Vector3 PositionSinPeriodTime;

  [MQ]
  public Vector3 PositionSinStartingRatio;

  [MQ]
  public Vector3 PositionSinMinimumOffset;

  [MQ]
  public Vector3 PositionSinMaximumOffset;

  [MQ]
  public Vector3 RotationSinPeriodTime;

  [MQ]
  public Vector3 RotationSinStartingRatio;

  [MQ]
  public Vector3 RotationSinMinimumOffset;

  [MQ]
  public Vector3 RotationSinMaximumOffset;


  [MQ]
  public Vector3 RotationSpeed;

	public Transform TransformToMove;

  private Vector3 _positionInitial;
  private Vector3 _positionValue;
  private bool _doPositionSin = true;
  private Vector3 _rotationInitial;
  private Vector3 _rotationValue;
  private bool _doRotationSin = true;
  private bool _doRotationSpeed = true;
  /// <summary>
  /// Degrees of steady spin accumulated so far, added on top of the start rotation.
  /// </summary>
  private Vector3 _rotationTotal;

 	private void Start () 
	{
		if (TransformToMove == null)
		{
			TransformToMove = transform;
		}
		
    _positionInitial = TransformToMove.position;
    _rotationInitial = TransformToMove.eulerAngles;

    // Starting phase is π·ratio/period: with period 2 and ratio 1 it is π/2, so that axis begins
    // at its maximum offset. A zero period gives phase 0.
    _positionValue = new Vector3(PositionSinPeriodTime.x == 0 ? 0 : Mathf.PI * PositionSinStartingRatio.x / PositionSinPeriodTime.x,
                                PositionSinPeriodTime.y == 0 ? 0 : Mathf.PI * PositionSinStartingRatio.y / PositionSinPeriodTime.y,
                                PositionSinPeriodTime.z == 0 ? 0 : Mathf.PI * PositionSinStartingRatio.z / PositionSinPeriodTime.z);

    _rotationValue = new Vector3(RotationSinPeriodTime.x == 0 ? 0 : Mathf.PI * RotationSinStartingRatio.x / RotationSinPeriodTime.x,
                                RotationSinPeriodTime.y == 0 ? 0 : Mathf.PI * RotationSinStartingRatio.y / RotationSinPeriodTime.y,
                                RotationSinPeriodTime.z == 0 ? 0 : Mathf.PI * RotationSinStartingRatio.z / RotationSinPeriodTime.z);


    // Motion runs when any axis has a nonzero range, using Unity's vector inequality, which
    // ignores tiny differences.
    _doPositionSin = PositionSinMaximumOffset - PositionSinMinimumOffset != new Vector3(0, 0, 0);
    _doRotationSin = RotationSinMaximumOffset - RotationSinMinimumOffset != new Vector3(0, 0, 0);
    _doRotationSpeed = (RotationSpeed != new Vector3(0, 0, 0));
  }

  private void OnApplicationQuit()
  {

	}

	private void Update () 
	{
    // Each axis advances by π·dt/period, so period is the time to go from one extreme to the other
    // and a full swing takes twice as long.
    float value = Mathf.PI * Time.deltaTime;

    if (_doPositionSin)
    {
    _positionValue += new Vector3(PositionSinPeriodTime.x == 0?0: value/PositionSinPeriodTime.x, 
                                PositionSinPeriodTime.y == 0? 0 :value / PositionSinPeriodTime.y, 
                                PositionSinPeriodTime.z == 0? 0 :value / PositionSinPeriodTime.z);

    // (sin+1)/2 maps the wave to 0..1 across min..max: with period 2 and ratio 0 an axis starts
    // mid-range, reaches max at 1 s, mid at 2 s and min at 3 s. An axis with zero period holds at
    // mid-range.
    TransformToMove.position = new Vector3(_positionInitial.x + PositionSinMinimumOffset.x + (Mathf.Sin(_positionValue.x) + 1.0f) / 2.0f * (PositionSinMaximumOffset.x - PositionSinMinimumOffset.x),
                                _positionInitial.y + PositionSinMinimumOffset.y + (Mathf.Sin(_positionValue.y) + 1.0f) / 2.0f * (PositionSinMaximumOffset.y - PositionSinMinimumOffset.y),
                                _positionInitial.z + PositionSinMinimumOffset.z + (Mathf.Sin(_positionValue.z) + 1.0f) / 2.0f * (PositionSinMaximumOffset.z - PositionSinMinimumOffset.z)                               
                                );
    }

    if (_doRotationSin)
    {
      // The steady spin is added here too, so the else branch runs only when there is spin but no
      // sine range.
      _rotationTotal += RotationSpeed * Time.deltaTime;

      _rotationValue += new Vector3(RotationSinPeriodTime.x == 0 ? 0 : value / RotationSinPeriodTime.x,
                                  RotationSinPeriodTime.y == 0 ? 0 : value / RotationSinPeriodTime.y,
                                  RotationSinPeriodTime.z == 0 ? 0 : value / RotationSinPeriodTime.z);

      TransformToMove.eulerAngles = new Vector3(_rotationInitial.x + RotationSinMinimumOffset.x + (Mathf.Sin(_rotationValue.x) + 1.0f) / 2.0f * (RotationSinMaximumOffset.x - RotationSinMinimumOffset.x) + _rotationTotal.x,
                                  _rotationInitial.y + RotationSinMinimumOffset.y + (Mathf.Sin(_rotationValue.y) + 1.0f) / 2.0f * (RotationSinMaximumOffset.y - RotationSinMinimumOffset.y) + _rotationTotal.y,
                                  _rotationInitial.z + RotationSinMinimumOffset.z + (Mathf.Sin(_rotationValue.z) + 1.0f) / 2.0f * (RotationSinMaximumOffset.z - RotationSinMinimumOffset.z) + _rotationTotal.z                                 
                                  );                                             

    }
    else if (_doRotationSpeed)
    {
      _rotationTotal += RotationSpeed * Time.deltaTime;

      TransformToMove.eulerAngles = new Vector3(_rotationInitial.x + _rotationTotal.x,
                                                _rotationInitial.y + _rotationTotal.y,
                                                _rotationInitial.z + _rotationTotal.z
                                  );
    }

	}

}

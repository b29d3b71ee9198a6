/// <summary>
/// Time-driven movement: Init takes a start position and returns a vector3, Activate and Deactivate
/// take a time, and position and behavior ratio are queried by time.
/// </summary>
public interface IMovement
{
    bool Initialized { get; }
    bool Activated { get; }
    vector3 StartPosition { get; }

	vector3 Init(vector3 startPosition, bool activate, float time, float progressRatio);
	void Activate(float time);
	void Deactivate(float time);

    vector3 GetPositionBasedOnTime(float time);
    float GetBehaviorRatio(float time);
}

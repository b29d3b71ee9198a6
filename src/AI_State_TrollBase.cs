/// <summary>
/// A minimal state that only tracks activation. The first non-zero start time is stored and
/// "StateIn" is sent; later calls are ignored, including 0. It therefore never deactivates or sends
/// "StateOut", and In, Execute and Out do nothing.
/// </summary>
public class AI_State_TrollBase : IState
{
    public ObjObserverList Observers = new ObjObserverList();

    private float _startTime;

    public AI_State_TrollBase()
    {
    }

    public bool Activated
    {
        get
        {
            return !(_startTime == 0f);
        }
    }

    public float StartTime
    {
        get
        {
            return _startTime;
        }

        set
        {
            SetStartTime(value);
        }
    }

    public void SetStartTime(float startTime)
    {
        if (_startTime == 0 && startTime != 0f)
        {
            _startTime = startTime;
			Observers.NotifyObservers("StateIn");
        }
    }

    public void In()
    {
    }

    public void Execute(float clockTime)
    {
    }

    public void Out()
    {
    }
}

/*
 * Runs a timeline of named events laid end to end. Each event's Length accumulates into trigger
 * times, and Execute maps the time elapsed since the start time onto the current event and a 0–1
 * ratio within it. Whenever the event index changes, it calls OnEvent for subclasses and notifies
 * Observers with the event's name. Running past the last event deactivates the state by resetting
 * the start time to 0, which sends "StateOut". A start time of exactly 0 means inactive. Looping
 * states wrap elapsed time by the total and never reach the end.
 */
using System.Collections.Generic;

public class AI_State : IState
{
	public ObjObserverList Observers=new ObjObserverList();
	private AIDataEvent[] _events;
	private List<float> _triggerTimes=new List<float>();
	/// <summary>
	/// -1 means no event has fired yet in this activation.
	/// </summary>
	private int _currentEventIndex=-1;
	private float _eventRatio;
	private float _ratio;

	private float _startTime;
	private float _totalTime;
	private bool _loop;

	public AI_State(AIDataEvent[] events, bool loop = false)
	{
		_loop = loop;
		if (events!=null)
		{
			_events=events;
			RecalculateTimes();
		}
	}

	public float Ratio
	{
		get	{return _ratio;}
	}

	public float EventRatio
	{
		get {return _eventRatio;}
	}

	public float TotalTime
	{
		get {return _totalTime;}
	}

	public bool Activated
	{
		get
		{
			return !(_startTime==0f);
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

	public string CurrentEventName
	{
		get
		{
			if (_currentEventIndex>=0 && _currentEventIndex<_events.Length)
			{
				return _events[_currentEventIndex].EventName;
			}
			else
			{
				return null;
			}
		}
	}

	public int CurrentEventIndex
	{
		get
		{
			return _currentEventIndex;
		}
	}

	/// <summary>
	/// Changes only the first event with that name; trigger times stay stale until RecalculateTimes
	/// is called.
	/// </summary>
	public void SetTime(string eventName, float length)
	{
		foreach (AIDataEvent ev in _events)
		{
			if (ev.EventName==eventName)
			{
				ev.Length=(length);
				break;
			}
		}
	}

	/// <summary>
	/// Example: lengths 1, 2 and 0.5 give trigger times 1, 3 and 3.5 and a total of 3.5.
	/// </summary>
	public void RecalculateTimes()
	{
		_triggerTimes.Clear();

		float lastTime=0;
		foreach (AIDataEvent ev in _events)
		{
			lastTime+=ev.Length;
			_triggerTimes.Add(lastTime);
		}
		_totalTime=lastTime;
	}

	public void SetStartTime(float startTime)
	{
		// Returning to 0 resets the index, so the next activation replays from the first event.
		if (_startTime!=0f && startTime==0f)
		{
			_currentEventIndex=-1;
			Observers.NotifyObservers("StateOut");
		}
		else if (_startTime==0 && startTime!=0f)
		{
			Observers.NotifyObservers("StateIn");
		}
		_startTime=startTime;
	}

	public virtual void In()
	{
        LogFacade.debug(LogFacade.Context.AI_State, "DEBUGGING: AI_State.In");
	}

	public virtual void Execute(float clockTime)
	{
		if (Activated)
		{
			int newEvtIndex=0;
			float prevTriggerTime=0;
			float currentTime=clockTime-_startTime;
			if (_loop)
			{
				// Example: total 3.5 and elapsed 5 wrap to 1.5.
				currentTime=currentTime%_totalTime;
			}
			_ratio=currentTime/_totalTime;
			// newEvtIndex ends as the count of trigger times not above currentTime. With times 1,
			// 3, 3.5 and currentTime 1.5 it is 1, and eventRatio is (1.5-1)/(3-1)=0.25; past every
			// trigger, eventRatio keeps its old value.
			foreach (float triggerTime in _triggerTimes)
			{
				if (currentTime<triggerTime)
				{
					_eventRatio=(currentTime-prevTriggerTime)/(triggerTime-prevTriggerTime);
					break;
				}
				prevTriggerTime=triggerTime;
				newEvtIndex++;
			}
			if (newEvtIndex!=_currentEventIndex)
			{
				if (newEvtIndex>=_events.Length)
				{
                    LogFacade.debug(LogFacade.Context.AI_State, "DEBUGGING: AI_State.Event END");
					SetStartTime(0);
				}
				else
				{
					// Events jumped over between two ticks are still fired in order, with
					// eventRatio temporarily 0; only the event actually reached sees the real
					// ratio.
					while (_currentEventIndex<newEvtIndex)
					{
						_currentEventIndex++;
						if (_currentEventIndex==newEvtIndex)
						{
							CallEvent(_currentEventIndex);
						}
						else
						{
							float backupRatio=_eventRatio;
							_eventRatio=0;
							CallEvent(_currentEventIndex);
							_eventRatio=backupRatio;
						}
					}
					// When the index moves backward, as after a loop wrap, only the new event
					// fires and earlier ones are not replayed.
					if (_currentEventIndex>newEvtIndex)
					{
						CallEvent(newEvtIndex);
					}
				}
			}
		}
	}

	public virtual void OnEvent(string Event)
	{
	}

	public virtual void Out()
	{
        LogFacade.debug(LogFacade.Context.AI_State, "DEBUGGING: AI_State.Out");
	}

	private void CallEvent(int eventIndex)
	{
        LogFacade.debug(LogFacade.Context.AI_State, "DEBUGGING: AI_State.Event " + _events[eventIndex].EventName);
		_currentEventIndex=eventIndex;
		OnEvent(_events[eventIndex].EventName);
		Observers.NotifyObservers(_events[eventIndex].EventName);
	}
}

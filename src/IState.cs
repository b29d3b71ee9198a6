/*
 * State with In, Execute receiving a clock time, and Out, plus an activated flag and a settable
 * start time.
 */
using UnityEngine;

public interface IState
{
    bool Activated { get; }
    float StartTime { get; set; }

    void In();
    void Execute(float clockTime);
    void Out();
}

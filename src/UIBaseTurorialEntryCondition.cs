/*
 * Entry task base that adds a FailedMessage text for conditions.
 */
using UnityEngine;

public abstract class UIBaseTurorialEntryCondition : UIBaseTurorialEntryTask
{
    public string FailedMessage;
}

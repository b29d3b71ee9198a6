/*
 * Declares an arena-switch trigger receiver that adds nothing to TriggerReceiver.
 */
using A2m.Server;
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/TriggerReceiverArenaSwitch")]
public class TriggerReceiverArenaSwitch : TriggerReceiver
{
}

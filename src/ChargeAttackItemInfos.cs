/*
 * Component that exposes one ChargeAttackItemData for editing on a game object.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/ChargeAttackItemInfos")]
public class ChargeAttackItemInfos : MonoBehaviour
{
  public ChargeAttackItemData ChargeAttackData;

}

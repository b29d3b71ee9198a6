/*
 * Supplies the fixed settings of the stomp charge attack and the runtime record a charge attack
 * works from. StompCharge.Infos builds one ChargeAttackItemData on first read and returns that
 * same object afterwards. The implicit conversion turns such item data into a fresh
 * ChargeAttackInfos with its own lists, so a charge can be adjusted without touching the cached
 * settings.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ChargeAttackDefines
{

    public static class StompCharge
    {
        /// <summary>
        /// Null until Infos is first read and cached after that, so edits to the returned object
        /// affect every later reader.
        /// </summary>
        private static ChargeAttackItemData _infos = null;
        public static ChargeAttackItemData Infos
        {
            get
            {
                if (_infos != null)
                    return _infos;

                _infos = new ChargeAttackItemData();
                _infos.AnimationChargeIn = "Stomp03";
                _infos.AnimationChargeLoop = "Stomp01";
                _infos.ChargeInFXs = new List<string> { "FX_SuperStompBall" };
                _infos.ChargeLoopFXs = new List<string> { "FX_SuperStompFall", "FX_SuperStompTail" };
                _infos.ChargeTimeDelay = 0.20f;
                // Movement is purely vertical: zero x, with negative y for both the distance limit
                // and the speed.
                _infos.ChargingMaxDistance = new Vector2(0.0f, -9999.0f);
                _infos.ChargingSpeed = new Vector2(0.0f, -20.0f);
                // ORs in the bit with value 16 and keeps any bits the data already had.
                _infos.RayMask |= 16;
                _infos.RayMinDist = new Vector2(0, 1.25f);
                return _infos;
            }
        }
    }

    public class ChargeAttackInfos
    {
        public string AnimationChargeIn = string.Empty;
        public string AnimationChargeLoop = string.Empty;
        public List<string> ChargeInFXs = new List<string>();
        public List<string> ChargeLoopFXs = new List<string>();
        public List<string> ChargeEndFXs = new List<string>();
        public float ChargeTimeDelay;
        public Vector2 ChargingSpeed = Vector2.zero;
        public Vector2 ChargingMaxDistance = Vector2.zero;
        public float FixedZoneTime;

        /// <summary>
        /// The position and id fields are runtime values; the implicit conversion leaves them at
        /// their defaults.
        /// </summary>
        public Vector2 ChargingStartPosition = Vector2.zero; 
        public Vector2 ChargingServerEndPosition = Vector2.zero;
        public Vector2 ChargePositionTarget = Vector2.zero; 
        public int ItemId = -1;
        public int ZoneId = -1;
        public bool WallCollision = false;
        public void Reset()
        {
            AnimationChargeIn = string.Empty;
            AnimationChargeLoop = string.Empty;
            ChargeLoopFXs.Clear();
            ChargeEndFXs.Clear();
            ChargeTimeDelay = 0.0f;
            ChargingMaxDistance = Vector2.zero;
            FixedZoneTime = 0.0f;
            ChargingStartPosition = Vector2.zero;
            ChargingServerEndPosition = Vector2.zero;
            ChargePositionTarget = Vector2.zero;
            ItemId = -1;
            ZoneId = -1;
            WallCollision = false;
        }

        /// <summary>
        /// Each list is filled from a ToArray snapshot into the new object's own list, so later
        /// changes to the source lists don't show here. A null source throws on the first field
        /// read.
        /// </summary>
        public static implicit operator ChargeAttackInfos(ChargeAttackItemData chargeAttackItemInfos)
        {
            ChargeAttackInfos infos = new ChargeAttackInfos();
            infos.AnimationChargeIn = chargeAttackItemInfos.AnimationChargeIn;
            infos.AnimationChargeLoop = chargeAttackItemInfos.AnimationChargeLoop;
            infos.ChargeInFXs.Clear();
            infos.ChargeInFXs.InsertRange(0, chargeAttackItemInfos.ChargeInFXs.ToArray());
            infos.ChargeLoopFXs.Clear();
            infos.ChargeLoopFXs.InsertRange(0, chargeAttackItemInfos.ChargeLoopFXs.ToArray());
            infos.ChargeEndFXs.Clear();
            infos.ChargeEndFXs.InsertRange(0, chargeAttackItemInfos.ChargeEndFXs.ToArray());
            infos.ChargeTimeDelay = chargeAttackItemInfos.ChargeTimeDelay;
            infos.ChargingSpeed = chargeAttackItemInfos.ChargingSpeed;
            infos.ChargingMaxDistance = chargeAttackItemInfos.ChargingMaxDistance;
            return infos;
        }
    }
}

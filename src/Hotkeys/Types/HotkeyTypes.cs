/*
 * Names hotkey categories. Pet stays in place though it is marked obsolete, so NONE keeps the
 * value 5.
 */
namespace Hotkeys.Types {
    using System;

    public enum HotkeyTypes {
        Melee,
        Ranged,
        Consumable,
        MiscOrSocial,
        [Obsolete("was used in DD1 to cover a hotkey for pets, now replaced by a Pet Command (Command bars)")]
        Pet,
        NONE
    }
}

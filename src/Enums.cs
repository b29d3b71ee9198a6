/*
 * Shared enums for blend modes, leaderboard score, sort direction and time span, size labels,
 * social status and tabs, book sections, effect icons, notifications and gifting contexts.
 */
using UnityEngine;

public enum BlendMode
{
    Copy,
    Multiply,
    MultiplyDouble,
    Add,
    AddSmoooth,
    Blend
}

public enum LeaderBoardScoreType
{
    TIME,
    DISTANCE,
    RANKED
}

public enum LeaderBoardSortDirection
{
    ASC,
    DESC
}

public enum LeaderBoardTimeSpan
{
    DAY,
    WEEK,
    ALLTIME
}

public enum SizeLabel
{
    Small,
    Medium,
    Large
}

public enum StatusIconType
{
    None,
    GroupLeader,
    DoNotDisturb,
    LookingForGroup
}

public enum SocialTabs
{
    Friends,
    Group,
    NearBy
}

public enum BookSections
{
    Tailoring,
    Alchemy
}

public enum EffectTypeIcon
{
    /// <summary>
    /// Unknown is the zero value, so an unset EffectTypeIcon reads as Unknown.
    /// </summary>
    Unknown,
    ResistFire,
    ResistIce,
    ResistEarth,
    Defence,
    ResistLightning,
    ResistAir,
    FireDamage,
    IceDamage,
    EarthDamage,
    BluntDamage,
    LightningDamage,
    AirDamage,
    Healing,
    Health,
    Time
}

public enum NotificationType
{
    /// <summary>
    /// NoType is zero and therefore the default for an unset NotificationType.
    /// </summary>
    NoType,
    EventPopup,
    BattleBox,
    Gift,
    LevelUp,
    NewNCMallItems,
    SpecialItem,
    TribeUpsell,
    ForestGuardianEvent,
    TMNTEvent
}

public enum GiftingContext
{
    /// <summary>
    /// None is zero, so a default GiftingContext carries no context.
    /// </summary>
    None,
    BananaShop,
    CashShop,
    Inventory
}

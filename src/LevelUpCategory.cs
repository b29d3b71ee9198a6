/*
 * Holds one category's state: a started flag and four lists that begin empty, none of which this
 * class links together.
 */
using System.Collections.Generic;
using A2m.Server;

public class LevelUpCategory
{
    public bool DisplayStarted;
    public List<ItemEffectType> BonusEffectType = new List<ItemEffectType>();
    public List<UIBaseComponent> Bonus = new List<UIBaseComponent>();
    public List<UIBaseComponent> BonusButton = new List<UIBaseComponent>();
    public List<int> PostBonusCount = new List<int>();
}

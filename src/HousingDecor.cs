/*
 * Housing object tagged with a decor type that decor anchor points filter on.
 */
using UnityEngine;

public class HousingDecor : HousingObject
{
    public HousingDecorDefines.HousingDecorType ObjectType;
}

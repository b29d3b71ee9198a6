/*
 * Data component holding one Replacement string, marked with the MQ attribute.
 */
using UnityEngine;

public class ReplaceByOptimizedObject : DataComponentAccessor
{
    [MQ]
    public string Replacement;

    public ReplaceByOptimizedObject()
    {
    
    }
}

/*
 * Adds no members of its own. StaticVineController derives from it.
 */
using UnityEngine;

public class ClimbLineController : DataComponentAccessor
{
}

// Marks a float field of a component as game data that the level editor shows and edits.
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class FLOAT_GAME_DATAAttribute : MQAttribute
{
}

// Generic description of a character controller by its data and the kinds of its properties;
// callers only name PropertyTypes in a using alias.
namespace Characters
{
	public class PlayerController<TData, TCollisionStates, TConstantForces, TInputs>
	{
		public enum PropertyTypes
		{
		}
	}
}

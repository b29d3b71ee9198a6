namespace Characters
{
	// The player's controller data and the enums naming its collision states, constant forces and inputs.
	public class PlayerControllerData
	{
		public enum CollisionStates
		{
		}

		public enum ConstantForces
		{
		}

		public enum Inputs
		{
		}
	}
}

namespace WorldGraphDefines
{
	// A step of a route search: the portal taken, how many steps from the start, and the step before.
	public class AStarNode
	{
		public DestNode DestNode;
		public int Step;
		public AStarNode From;

		public AStarNode(DestNode destNode, int step, AStarNode from)
		{
			DestNode = destNode;
			Step = step;
			From = from;
		}
	}
}

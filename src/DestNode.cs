// A portal of the world graph: in level LevelID, the portal object PortalID leads to level
// ToLevelID at spawn point ToSpawnID, for event EventID (-1 when not tied to an event).
public class DestNode
{
	public int ToLevelID;
	public int PortalID;
	public int LevelID;
	public int EventID;
	public int ToSpawnID;

	public DestNode(int toLevelID, int portalID, int levelID, int eventID, int toSpawnID)
	{
		ToLevelID = toLevelID;
		PortalID = portalID;
		LevelID = levelID;
		EventID = eventID;
		ToSpawnID = toSpawnID;
	}
}

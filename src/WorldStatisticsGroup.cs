// The group a row of the WorldStatistics catalogue belongs to, named as in the catalogue; ITEM rows
// are read as WEAPON rows, and Level is the catalogue's other spelling of LEVEL.
public enum WorldStatisticsGroup
{
	CHARACTER,
	MONSTER,
	ITEM,
	WEAPON,
	LEVEL,
	Level = LEVEL,
	Badge_Stats,
	PlayerIntermediate,
	WorldBadgeEffects,
	COUNT
}

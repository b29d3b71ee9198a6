// Pet battle AI difficulty; parsed case-blind from "Easy", "Medium" and "Hard". NORMAL and MED
// are other names of MEDIUM.
public enum Difficulty
{
	EASY = 0,
	MEDIUM = 1,
	NORMAL = 1,
	MED = 1,
	HARD = 2
}

/*
 * Holds the widgets of one plaque size variant and fills them from a score. Awake records the date
 * label's layout position. Populate writes the portrait, the rank and name, the level, the score
 * text chosen by game score type, and the date, which is moved off to y -100 when there is no
 * score.
 */
using UnityEngine;

public class UIPlaqueSize : UIContainer
{
    public SizeLabel Size;
    public UIPortrait Portrait;
    public UIText RankAndName;
    public UIText Level;
    public UIText Score;
    public UIText Date;
    public string DateFormat = "On MMMM d, yyyy";
    public string UnknownRank = "?";
    public string NoScore = "No Score Yet!";
    public string TiedScorePrefix = "T";

    /// <summary>
    /// The date label's authored y, restored whenever a score is shown after an earlier no-score
    /// row moved it.
    /// </summary>
    private float _dateOriginalY;

    public override void Awake()
    {
        base.Awake();
        _dateOriginalY = Date.RenderWindow.WindowParams.y;
    }

    public void Populate(LeaderBoardGame game, LeaderBoardTopScore score, bool isTie)
    {
        Portrait.SetCharacter(score.Character);
        // For example, a tied rank 4 reads "T4 - " followed by the name, and rank 0 reads "?" in
        // place of the number.
        RankAndName.SetText(string.Format("{0}{1} - {2}", isTie ? TiedScorePrefix : string.Empty, score.Rank > 0 ? score.Rank.ToString() : UnknownRank, score.Character.Name));
        Level.SetText("Level " + score.Character.GlobalLevel);
        Score.SetText(FormatScore(game, score));

        if (score.Score > 0)
        {
            Date.SetText(score.Time.ToString(DateFormat));
            Date.RenderWindow.WindowParams.y = _dateOriginalY;
        }
        else
        {
            // The label is moved out instead of hidden, and its previous text is not cleared.
            Date.RenderWindow.WindowParams.y = -100;
        }

        UpdateDirectChildren();
    }

    private string FormatScore(LeaderBoardGame game, LeaderBoardTopScore score)
    {
        // Zero shows NoScore before the type switch; any other value goes by the game's score
        // type.
        if (score.Score == 0)
        {
            return NoScore;
        }

        switch(game.ScoreType)
        {
        case LeaderBoardScoreType.TIME:
            return FormatTimeScore(score);
        case LeaderBoardScoreType.RANKED:
            return FormatRankedScore(score);
        case LeaderBoardScoreType.DISTANCE:
            return FormatDistanceScore(score);
        default:
            return "Best Score: " + score.Score;
        }
    }

    private string FormatTimeScore(LeaderBoardTopScore score)
    {
        // The score is in centiseconds: 12345 splits into 45 cs and 123 s, giving 2 min 3 s and
        // "Best Time: 02:03:45".
        int centiseconds = score.Score%100;
        int seconds = score.Score/100;
        int minutes = seconds/60;
        seconds %= 60;

        return string.Format("Best Time: {0}:{1}:{2}", minutes.ToString("D2"), seconds.ToString("D2"), centiseconds.ToString("D2"));
    }

    private string FormatDistanceScore(LeaderBoardTopScore score)
    {
        return "Best Score: " + score.Score + "m";
    }

    private string FormatRankedScore(LeaderBoardTopScore score)
    {
        return "Best Score: " + score.Score + " Trophies";
    }

    public override void UpdateChilds()
	{
	    UpdateDirectChildren();
	}
}

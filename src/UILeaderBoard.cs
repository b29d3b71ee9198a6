/*
 * Leaderboard window. It picks a game and time span, fetches scores through LeaderBoardManager and
 * keeps one score set per game in a cache. Results enter through SetTopScores, which renders them
 * with PopulateScores after the active tab filters (all, friends, tribe) are applied. Rows are
 * laid out as a vertical stack of pooled UIPlaque instances. The current character is also shown
 * in the large PlaqueTemplate, either from their listed row or from their own score record. RANKED
 * games hide the time filter, force ALLTIME and grow the list area; leaving such a game undoes
 * this.
 */
using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;


public class UILeaderBoard : MonoBehaviour
{
    /// <summary>
    /// Game shown first; cast to short in Start.
    /// </summary>
    public int DefaultGameId = 1;

    public float TopPadding;
    public float VerticalSpacing = 1f;
    public float BottomPadding = 15f;

    public UIContainer PlaquesOuterContainer;
    public UIContainer PlaqueListContainer;
    public UIScrollBarsViewedContainer PlaqueScrollContainer;
    public UIScrollbar PlaqueListScrollbar;
    public UIPlaque PlaqueTemplate;
    public LeaderBoardTimeSpan DefaultTimeSpan;
    public UILabel NoScoresMessage;

    public UIButtonGroup TimesFilterButtonGroup;

    /// <summary>
    /// Upper bound on rows; the effective cap is the smaller of this and the game's MaxRanks.
    /// </summary>
    public int GlobalMaximumScores = 200;
    /// <summary>
    /// Pixels the list grows upward while the time filter is hidden for RANKED games.
    /// </summary>
    public int VerticalAdjustmentForTimelessGames = 45;

    private LeaderBoardGame _game;
    private LeaderBoardTimeSpan _timeSpan;
    /// <summary>
    /// The span the user last picked; it is restored when switching from a RANKED game back to a
    /// timed one.
    /// </summary>
    private LeaderBoardTimeSpan _lastNonForcedTimeSpan;

    /// <summary>
    /// Plaque pool indexed by row; it is reused on every repopulate, and rows past the current
    /// count are hidden rather than destroyed.
    /// </summary>
    private readonly List<UIPlaque> _existingPlaques = new List<UIPlaque>();
    private readonly NamedFilterManager<LeaderBoardTopScore> _filterManager = new NamedFilterManager<LeaderBoardTopScore>();
    private Dictionary<LeaderBoardGame, LeaderBoardCharacterScore> _currentCharacterScores;
    /// <summary>
    /// Keyed by game only. Each entry holds every time span, read via scores.Get(_timeSpan), so a
    /// span or tab change re-renders from the cache without a new request.
    /// </summary>
    private Dictionary<LeaderBoardGame, LeaderBoardScores> _topScoresCache;

    /// <summary>
    /// Names under which the filters are registered in _filterManager.
    /// </summary>
    private const string FILTER_TAB_ALL = "taball";
    private const string FILTER_TAB_FRIENDS = "tabfriends";
    private const string FILTER_TAB_TRIBE = "tabtribe";
    private const string FILTER_DROPDOWN_TRIBE = "dropdowntribe";

    private string _currentTab = FILTER_TAB_ALL;
    /// <summary>
    /// True while the layout is in the grown, time-filter-hidden state used for RANKED games.
    /// </summary>
    private bool _isAdjustedForTimelessGame;


    /// <summary>
    /// The loading timer shows and the outer container stays hidden until the first PopulateScores.
    /// Static data is ensured before SetGame because SetGame looks the game up by ID. Character
    /// scores are requested first so they can serve as the unranked fallback.
    /// </summary>
    public void Start()
    {
        GameFlow.HUDWindow.OpenLoadingTimer(true);
        PlaquesOuterContainer.SetDisplay(false);

        _timeSpan = DefaultTimeSpan;
        _lastNonForcedTimeSpan = DefaultTimeSpan;
        _topScoresCache = new Dictionary<LeaderBoardGame, LeaderBoardScores>();
        GameFlow.LeaderBoardManager.EnsureStaticData();

        FetchCharacterScores();
        SetGame((short) DefaultGameId);
    }

    /// <summary>
    /// The argument is the game ID as text; short.Parse throws on non-numeric input.
    /// </summary>
    public void OnGameChange(string gameId)
    {
        SetGame(short.Parse(gameId));
    }

    public void OnTimeSpanChange(string timeSpanName)
    {
        // The name must match a LeaderBoardTimeSpan member exactly, e.g. "ALLTIME"; Enum.Parse
        // throws otherwise.
        SetTimeSpan((LeaderBoardTimeSpan) Enum.Parse(typeof (LeaderBoardTimeSpan), timeSpanName));
    }

    /// <summary>
    /// Clears both tab filters but leaves any dropdown tribe filter in place.
    /// </summary>
    public void OnAllFilter()
    {
        _filterManager.UnsetFilter(FILTER_TAB_FRIENDS);
        _filterManager.UnsetFilter(FILTER_TAB_TRIBE); 
        UpdateTabFilter(FILTER_TAB_ALL);
    }

    public void OnMyFriendsFilter()
    {
        _filterManager.SetFilter(FILTER_TAB_FRIENDS, new GenericFilters.AcceptFilter<LeaderBoardTopScore>(FriendFilter));
        _filterManager.UnsetFilter(FILTER_TAB_TRIBE); 
        UpdateTabFilter(FILTER_TAB_FRIENDS);
    }

    public void OnMyTribeFilter()
    {
        // The tribe tab replaces any dropdown tribe filter with one built from the player's
        // current allegiance.
        _filterManager.SetFilter(FILTER_TAB_TRIBE, CreateTribeFilter(CurrentCharacter.Allegiance));
        _filterManager.UnsetFilter(FILTER_TAB_FRIENDS);
        _filterManager.UnsetFilter(FILTER_DROPDOWN_TRIBE);

        UpdateTabFilter(FILTER_TAB_TRIBE);
    }

    public void SetCharacterScores(Dictionary<LeaderBoardGame, LeaderBoardCharacterScore> scores)
    {
        _currentCharacterScores = scores;
    }

    /// <summary>
    /// Only the first score set for a game is cached; a later call for the same game is still
    /// displayed but does not replace the cached entry. FetchTopScores also re-enters here on a
    /// cache hit.
    /// </summary>
    public void SetTopScores(LeaderBoardGame game, LeaderBoardScores scores)
    {
        if (!_topScoresCache.ContainsKey(game))
        {
            _topScoresCache.Add(game, scores);
        }

        PopulateScores(game, scores);
    }

    private void SetTimeSpan(LeaderBoardTimeSpan timeSpan)
    {
        // Picking the current span is a no-op and triggers no fetch.
        if (timeSpan == _timeSpan)
        {
            return;
        }

        _timeSpan = timeSpan;
        _lastNonForcedTimeSpan = timeSpan;
        FetchTopScores();
    }

    /// <summary>
    /// Re-selecting the current game does nothing. The flag means layout changes happen only when
    /// crossing between RANKED and non-RANKED, so moving between two RANKED games leaves the layout
    /// alone. The forced ALLTIME is not written to _lastNonForcedTimeSpan, which keeps the user's
    /// choice for the restore branch.
    /// </summary>
    private void SetGame(short gameId)
    {
        if (_game != null && gameId == _game.Id)
        {
            return;
        }

        _game = GameFlow.LeaderBoardManager.GetGame(gameId);

        if (!_isAdjustedForTimelessGame && _game.ScoreType.Equals(LeaderBoardScoreType.RANKED))
        {
            TimesFilterButtonGroup.SetDisplay(false);
            _timeSpan = LeaderBoardTimeSpan.ALLTIME;
            _isAdjustedForTimelessGame = true;
            GrowPlaqueList(VerticalAdjustmentForTimelessGames);
        }
        else if(_isAdjustedForTimelessGame && !_game.ScoreType.Equals(LeaderBoardScoreType.RANKED))
        {
            _timeSpan = _lastNonForcedTimeSpan;
            // The group was hidden before its Start gathered its buttons.
            TimesFilterButtonGroup.UpdateButtons();
            TimesFilterButtonGroup.Select(_timeSpan.ToString());
            TimesFilterButtonGroup.SetDisplay(true);
            _isAdjustedForTimelessGame = false;
            ShrinkPlaqueList(VerticalAdjustmentForTimelessGames);
        }

        FetchTopScores();
    }

    private static void FetchCharacterScores()
    {
        GameFlow.LeaderBoardManager.GetScores(CurrentCharacter);
    }

    /// <summary>
    /// A cache hit renders at once; a miss shows the loading timer and requests scores, and
    /// PopulateScores closes the timer when the results are rendered.
    /// </summary>
    private void FetchTopScores()
    {
        if (_topScoresCache.ContainsKey(_game))
        {
            SetTopScores(_game, _topScoresCache[_game]);
            return;
        }


        GameFlow.HUDWindow.OpenLoadingTimer(true);
        GameFlow.LeaderBoardManager.GetScores(_game);
    }

    /// <summary>
    /// Rows are capped at maximumScores, and each row is placed at nextY. For example, with
    /// TopPadding 5, plaques 40 high and VerticalSpacing 1, rows sit at y 5, 46 and 87. Ranks 1 to
    /// 3 use Medium plaques and the rest use Small. Pooled plaques beyond the last row are hidden.
    /// If the character is listed, the scroll position is based on their row; otherwise the
    /// template shows their own score.
    /// </summary>
    private void PopulateScores(LeaderBoardGame game, LeaderBoardScores scores)
    {
        List<LeaderBoardTopScore> filteredScores = GetFilteredScores(scores);
        UIPlaque currentCharacterPlaque = null;
        int characterId = CurrentCharacter.CharacterId;
        bool isCurrentCharacterFound = false;
        short maximumScores = GetMaximumScore(game);
        float nextY = TopPadding;
        short scoreIndex;

        PlaquesOuterContainer.SetDisplay(true);
        
        if(filteredScores.Count == 0)
        {
            PlaqueScrollContainer.SetDisplay(false);
            NoScoresMessage.SetDisplay(true);
        }
        else
        {
            PlaqueScrollContainer.SetDisplay(true);
            NoScoresMessage.SetDisplay(false);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("UILeaderBoard: Populating " + filteredScores.Count + " scores for " + game + " in timespan " + _timeSpan);
        }

        for (scoreIndex=0; scoreIndex<filteredScores.Count; scoreIndex++)
        {
            if (scoreIndex >= maximumScores)
            {
                break;
            }

            // At the last allowed row this may return the current character's entry instead, if
            // they tie at that rank.
            LeaderBoardTopScore score = GetScore(filteredScores, scoreIndex, isCurrentCharacterFound, maximumScores);
            bool isCurrentCharacter = score.Character.CharacterId == characterId;
            UIPlaque plaque = GetPlaque(scoreIndex);
            SizeLabel size = (score.Rank <= 3)
                                 ? SizeLabel.Medium
                                 : SizeLabel.Small;

            ((Component)plaque).gameObject.transform.parent = ((Component)PlaqueScrollContainer).gameObject.transform;
            plaque.UpdateDirectChildren();
            // Row names embed the zero-padded rank and index, e.g. rank 7 at index 12 gives
            // "plaque_r007_i012".
            plaque.SetName("plaque_r" + score.Rank.ToString("D3") + "_i" + scoreIndex.ToString("D3"));
            plaque.Populate(size, game, score, IsTie(filteredScores, score, scoreIndex), isCurrentCharacter);
            plaque.ForciblyHide(false);
            plaque.Show();

            plaque.RenderWindow.WindowParams.y = nextY;
            if (isCurrentCharacter)
            {
                // The template repeats the character's row at Large size, with the same tie flag.
                PlaqueTemplate.Populate(SizeLabel.Large, game, score, IsTie(filteredScores, score, scoreIndex), true);
                PlaqueTemplate.SetDisplay(true);
                currentCharacterPlaque = plaque;
                isCurrentCharacterFound = true;
            }

            nextY += (GetRenderWindowHeight(plaque) + VerticalSpacing);
        }

        for (short i=scoreIndex; i<_existingPlaques.Count; i++)
        {
            _existingPlaques[i].ForciblyHide(true);
        }

        nextY += BottomPadding;
        PlaqueScrollContainer.UpdateDirectChildren();
        float currentPositionY = 0;

        if (isCurrentCharacterFound)
        {
            // For example, a row at y 200 in a 300-high scroll container with a 40-high plaque
            // gives 200 + (300 - 40) / 2 = 330.
            currentPositionY = currentCharacterPlaque.RenderWindow.WindowParams.y + ((GetRenderWindowHeight(PlaqueScrollContainer) - GetRenderWindowHeight(currentCharacterPlaque))/2);
        }
        else
        {
            PopulateUnrankedCurrentCharacterScore(game);
        }

        PlaqueScrollContainer.UpdateContainedElements<UIPlaque>();
        // The content height is the stacked rows plus BottomPadding.
        PlaqueScrollContainer.SetViewWindow(nextY, 0);
        PlaqueScrollContainer.SetScrollPositionY(currentPositionY);
        PlaquesOuterContainer.SetDisplay(true);

        GameFlow.HUDWindow.OpenLoadingTimer(false);
    }

    /// <summary>
    /// Uses the character's stored score for this game when one has arrived; otherwise the score is
    /// built from the character alone. Either way it is never marked as tied.
    /// </summary>
    private void PopulateUnrankedCurrentCharacterScore(LeaderBoardGame game)
    {
        LeaderBoardTopScore score;
        if (_currentCharacterScores != null && _currentCharacterScores.ContainsKey(game))
        {
            score = new LeaderBoardTopScore(CurrentCharacter, _currentCharacterScores[game]);
        }
        else
        {
            score = new LeaderBoardTopScore(CurrentCharacter);
        }
        PlaqueTemplate.Populate(SizeLabel.Large, game, score, false, true);
        PlaqueTemplate.SetDisplay(true);
    }

    private void UpdateTabFilter(string tabName)
    {
        // Re-pressing the active tab skips the refresh, even though the filter setters have
        // already run.
        if (tabName == _currentTab)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Already at " + _currentTab + ".  No change.");
            }

            return;
        }

        _currentTab = tabName;
        FetchTopScores();
    }

    /// <summary>
    /// The span's list is handed to the filter manager on every render, so the active named filters
    /// always apply to the current game and span.
    /// </summary>
    private List<LeaderBoardTopScore> GetFilteredScores(LeaderBoardScores scores)
    {
        List<LeaderBoardTopScore> rawScores = scores.Get(_timeSpan);

        _filterManager.SetEntries(rawScores);

        return _filterManager.Filter();
    }

    private static bool FriendFilter(LeaderBoardTopScore score)
    {
        CharacterLightData character = score.Character;

        // Linear scan of the player's friend list for a matching character ID.
        foreach (FriendData friend in CurrentCharacter.FriendList.List.Values)
        {
            if (character.CharacterId == friend.GetCharId())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The tribe is captured when the filter is created, so it stays fixed until the tribe tab is
    /// pressed again.
    /// </summary>
    private static GenericFilters.AcceptFilter<LeaderBoardTopScore> CreateTribeFilter(TribeType tribe)
    {
        return delegate(LeaderBoardTopScore score) 
        { 
            return score.Character.Allegiance == tribe;
        };
    }

    private UIPlaque GetPlaque(int scoreIndex)
    {
        // Rows are requested in order from 0, so a new clone is appended at exactly index
        // scoreIndex.
        if (scoreIndex < _existingPlaques.Count)
        {
            return _existingPlaques[scoreIndex];
        }

        UIPlaque plaque = (UIPlaque)Instantiate(PlaqueTemplate);
        _existingPlaques.Add(plaque);

        return plaque;
    }
        
    private short GetMaximumScore(LeaderBoardGame game)
    {
        // For example, GlobalMaximumScores 200 and MaxRanks 100 give 100.
        return (short) Math.Min(GlobalMaximumScores, game.MaxRanks);
    }

    private static LeaderBoardTopScore GetScore(List<LeaderBoardTopScore> scores, short scoreIndex, bool isCurrentCharacterFound, short maximumScores)
    {
        LeaderBoardTopScore score = scores[scoreIndex];

        // Every row except the last allowed one is returned unchanged, as is the last row once the
        // character has already appeared.
        if (isCurrentCharacterFound || ((scoreIndex + 1) < maximumScores))
        {
            return score;
        }

        short currentRank = score.Rank;
        int characterId = CurrentCharacter.CharacterId;
        int scoreCount = scores.Count;
        // Scans forward through entries sharing the last row's rank and stops at the first higher
        // rank. For example, with a cap of 100, row 99 at rank 98 and the character at index 101
        // also at rank 98, the character's entry fills the last slot.
        for (short i=scoreIndex; i<scoreCount; i++)
        {
            if (scores[i].Rank > currentRank)
            {
                break;
            }

            if (scores[i].Character.CharacterId == characterId)
            {
                return scores[i];
            }
        }

        return score;
    }

    /// <summary>
    /// An entry is a tie when either neighbour has the same rank; ranks [1, 2, 2, 4] mark indexes 1
    /// and 2.
    /// </summary>
    private static bool IsTie(List<LeaderBoardTopScore> scores, LeaderBoardTopScore score, short scoreIndex)
    {
        if (scoreIndex > 0 && scores[scoreIndex-1].Rank == score.Rank)
        {
            return true;
        }

        if (scoreIndex != scores.Count-1 && scores[scoreIndex+1].Rank == score.Rank)
        {
            return true;
        }

        return false;
    }

    private static float GetRenderWindowHeight(UIBaseComponent obj)
    {
        return obj.RenderWindow.WindowParams.height;
    }

    private static CharacterData CurrentCharacter
    {
        get
        {
            return GameGlobals.CharacterInfos.PlayerInfos.Character;
        }
    }

    /// <summary>
    /// Moves the list top up by the adjustment and makes the container, scrollbar and scroll view
    /// that much taller; ShrinkPlaqueList applies the exact inverse.
    /// </summary>
    private void GrowPlaqueList(int verticalAdjustment)
    {
        PlaqueListContainer.RenderWindow.WindowParams.y -= verticalAdjustment;
        PlaqueListContainer.RenderWindow.WindowParams.height += verticalAdjustment;
        PlaqueListScrollbar.RenderWindow.WindowParams.height += verticalAdjustment;
        PlaqueScrollContainer.RenderWindow.WindowParams.height += verticalAdjustment;
    }

    private void ShrinkPlaqueList(int verticalAdjustment)
    {
        PlaqueListContainer.RenderWindow.WindowParams.y += verticalAdjustment;
        PlaqueListContainer.RenderWindow.WindowParams.height -= verticalAdjustment;
        PlaqueListScrollbar.RenderWindow.WindowParams.height -= verticalAdjustment;
        PlaqueScrollContainer.RenderWindow.WindowParams.height -= verticalAdjustment;
    }
}

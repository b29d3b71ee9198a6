/*
 * Leaderboard row with several size variants in Sizes. Populate shows the variant whose Size
 * matches and copies its height onto this plaque. It then chooses a background from rank, size and
 * highlight, and fills the chosen variant's fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPlaque : UIScrollElementContainer
{
    public List<UIPlaqueSize> Sizes;

    public List<Texture2D> CurrentCharacterBackgrounds;
    public List<Texture2D> TopRankBackgrounds;
    public List<Texture2D> TopRankHighlightedBackgrounds;
    public Texture2D BottomRankBackground;
    public Texture2D BottomRankHighlightedBackground;

    private UIPlaqueSize _visiblePlaque;

    public void Populate(SizeLabel size, LeaderBoardGame game, LeaderBoardTopScore score, bool isTie, bool isCurrentCharacter)
    {
        SetSize(size);
        SetBackground(size, score, isCurrentCharacter);
        _visiblePlaque.Populate(game, score, isTie);
    }

    private void SetSize(SizeLabel size)
    {
        // All other variants are hidden. If none matches, _visiblePlaque keeps its previous value.
        foreach(UIPlaqueSize plaque in Sizes)
        {
            if (plaque.Size == size)
            {
                _visiblePlaque = plaque;
                _visiblePlaque.Portrait.SetSize(size);
                plaque.SetDisplay(true);
            }
            else
            {
                plaque.SetDisplay(false);
            }
        }

        SetHeight();
    }

    private void SetHeight()
    {
        RenderWindow.WindowParams.height = _visiblePlaque.RenderWindow.WindowParams.height;
    }
    
    private void SetBackground(SizeLabel size, LeaderBoardTopScore score, bool isCurrentCharacter)
    {
        // Rank 0 maps to index 3; other ranks map to rank - 1 clamped to 0..3, so rank 1 maps to
        // 0, rank 3 to 2 and rank 10 to 3.
        short backgroundIndex = 3;
        if (score.Rank != 0)
        {
            backgroundIndex = (short) Mathf.Clamp(score.Rank - 1, 0, 3);
        }
        
        // Branches are tried in order. A texture list shorter than the index sends the choice to
        // the next branch, and when no branch matches, the previous background stays.
        if (size == SizeLabel.Large && CurrentCharacterBackgrounds.Count > backgroundIndex )
        {
            Style.normal.background = CurrentCharacterBackgrounds[backgroundIndex];
        }
        else if((size == SizeLabel.Medium || score.Rank < 4) && TopRankBackgrounds.Count > backgroundIndex && TopRankHighlightedBackgrounds.Count > backgroundIndex)
        {
            Style.normal.background = isCurrentCharacter ? TopRankHighlightedBackgrounds[backgroundIndex] : TopRankBackgrounds[backgroundIndex];
        }
        else if(size == SizeLabel.Small || score.Rank >= 4)
        {
            Style.normal.background = isCurrentCharacter ? BottomRankHighlightedBackground : BottomRankBackground;
        }
    }

    public override void UpdateChilds()
	{
	    UpdateDirectChildren();
	}
}

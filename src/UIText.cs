/*
 * Renders a rich-text IMGUI label that lays out its own words, icons, rules and formatted blocks
 * by parsing custom angle-bracket tags. Each Draw calls FancyLabel, which walks the text segment
 * by segment, keeping the pen position, font, colour and line state in fields shared with SetIcon,
 * ChangeLine, the WriteText methods and FText. After the text changes, the first pass only
 * measures, because DrawLabel draws nothing until _firstPassDone is set; that pass records
 * per-line centring offsets and the text height used for vertical centring, and later passes draw.
 * When ScrollSpeed is positive, a growing reveal count limits how many characters and icons are
 * drawn. DispatchTextLineByLine separately splits a text into pages of wrapped lines, keeping tags
 * and reopening colour tags that cross a page boundary.
 */
using System;
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;

[AddComponentMenu("UI/Components/Labels/Text")]
public partial class UIText : UILabel
{
	/// <summary>
	/// Fonts switched to by the bold, italic and closing font tags; Awake fills any left unset with
	/// the style's font, so a missing bold or italic font renders as the normal one.
	/// </summary>
	public Font NormalFont;
	public Font BoldFont;
	public Font ItalicFont;

	/// <summary>
	/// Inline icon textures. The icon tags handled in FancyLabel read them with a one-based
	/// two-digit index (01 is element 0), while the icon= field of an FText block uses a zero-based
	/// index.
	/// </summary>
	public List<Texture> IconTextures = new List<Texture>();
	public TextAlignment Alignment;
	/// <summary>
	/// Fonts chosen by a font tag whose single digit after the 'f' is the index, so only entries 0
	/// to 9 are reachable; an index past the end leaves the current font unchanged.
	/// </summary>
	public List<Font> TextFonts = new List<Font>();

	/// <summary>
	/// When set, the measuring pass moves the window so the text is centred vertically in it, and a
	/// content change first puts the window back at _initialY.
	/// </summary>
	public bool AlignmentInMiddle;

	/// <summary>
	/// When set, Draw passes each new content once through GameFlow.TextProcessor.HandleTextStyle
	/// and keeps the result as the content.
	/// </summary>
	public bool HandleTextStyle;

	public float PIXEL_OFFSET_AFTER_IMAGE = 7;
	public Texture TextureLine;

	/// <summary>
	/// Default distance between lines. _currentLineHeight can be raised for the current line only,
	/// by a break or rule tag with a height or by a tall FText block; ChangeLine puts it back to
	/// LineHeight after a normal break.
	/// </summary>
	public float LineHeight = 20;
	public float _currentLineHeight;

	/// <summary>
	/// Default inline icon size. _iconSizeY is also the fixed height of every style from
	/// GetFontStyle.
	/// </summary>
	int _iconSizeX = 28;
	int _iconSizeY = 28;

	/// <summary>
	/// Icon line state, where -1 means no icon on the current line. The first icon stores the
	/// line's top here and the icon's bottom in _nextLineY, and ChangeLine then jumps to _nextLineY
	/// instead of adding a line height, so text after a tall icon starts below it.
	/// </summary>
	float _tempIconCurrentY = -1;
	float _nextLineY = -1;

	/// <summary>
	/// Text colour of the style as found in Awake; a closing colour tag and an invalid colour value
	/// both return to it.
	/// </summary>
	Color _originalColor;

	/// <summary>
	/// Copy of the text being revealed; when the content differs from it, Draw restarts the reveal
	/// from zero. OnDisable clears it so enabling the label again also restarts.
	/// </summary>
	string _scrollingText;

	/// <summary>
	/// Characters revealed per second; zero or negative shows the whole text at once.
	/// </summary>
	public float ScrollSpeed;
	/// <summary>
	/// How many characters are revealed, grown by ScrollSpeed times frame time and cut back after
	/// each completed pass to the count actually laid out; an icon counts as one character.
	/// </summary>
	float _scrollLength;

	float _currentX;
	float _currentY;

	/// <summary>
	/// Height of the last layout: the last line's top minus the area top, plus one LineHeight.
	/// </summary>
	public float TextHeight
	{
		get { return this._textHeight; }
	}
	int _currentScrollingCharacters;

	/// <summary>
	/// False during the measuring pass that follows a content change; DrawLabel draws nothing until
	/// it is true, and FancyLabel sets it at the end of a pass.
	/// </summary>
	bool _firstPassDone;
	public bool FirstPassDone
	{
		get { return _firstPassDone; }
		set { _firstPassDone = value; }
	}

	/// <summary>
	/// Set by an alignment tag: centred and right-aligned pieces then use an anchor across the full
	/// width instead of the offsets stored in _spaceCenter.
	/// </summary>
	bool _instantAlign;
	/// <summary>
	/// Right margin in pixels for right-aligned pieces, read from the space option of the alignment
	/// tag and reset by its closing tag.
	/// </summary>
	int _alignmentSpace;
	/// <summary>
	/// Width of a single 'i' in the label style; FancyLabel adds it after a text segment that is
	/// directly followed by a tag.
	/// </summary>
	float _spaceWidth;

	float _textHeight;
	float _initialY;

	/// <summary>
	/// Centring offsets keyed by line number, the line's top divided by LineHeight and truncated.
	/// Each value is half the space left on that line: xMax 400 with the line ending at x 300
	/// stores 50. The first value for a line is kept, and Draw clears the table on a content change
	/// for centred layouts.
	/// </summary>
	Dictionary<int, float> _spaceCenter = new Dictionary<int, float>();
	/// <summary>
	/// Content as last processed by Draw; any difference from the current content starts a new
	/// measuring pass.
	/// </summary>
	string _lastContent = string.Empty;

	public bool UseDispatchText;


	/// <summary>
	/// Only the width changes; the icon height, and with it the style height from GetFontStyle,
	/// stays as it is.
	/// </summary>
	public void SetIconXSize(int iconSize)
	{
		_iconSizeX = iconSize;
	}

	/// <summary>
	/// Only replaces the content; Draw notices the change on its next call and restarts measuring
	/// and scrolling.
	/// </summary>
	public override void SetText(string text)
	{
		this.Content.text = text;
	}

	protected override void Init()
	{
		InitializingSpaceWidth();
		_initialY = this.RenderWindow.WindowParams.y;

		// Every "#UI_" is removed and everything else in the content becomes the localisation ID.
		// A failed lookup leaves the label empty instead of showing the ID.
		if(this.Content.text.Contains("#UI_"))
		{
			string uiTextID = this.Content.text.Replace("#UI_",string.Empty);
			string uiTextContent = string.Empty;
			if(GameGlobals.LocalizationHandler.GetUIText(uiTextID, out uiTextContent))
			{
				this.Content.text = GameFlow.TextProcessor.HandleTextStyle(uiTextContent);	
			}
			else
			{
				this.Content.text = string.Empty;			
			}
		}
	}

	void InitializingSpaceWidth()
	{
		GUIContent curContent = new GUIContent("i");
		Vector2 size = this.GetFontStyle().CalcSize(curContent);
		_spaceWidth = size.x;
	}

	/// <summary>
	/// Runs a measuring pass right away, so TextHeight, the centring offsets and the vertical
	/// position are computed before the next Draw.
	/// </summary>
	public void CalculateFirstDraw()
	{
		InitializingSpaceWidth();
		_firstPassDone = false;
		Draw ();
	}

	public override bool Draw()
	{
		// Any content change restarts the reveal.
		if(this._scrollingText != this.Content.text)
		{
			this._scrollingText = this.Content.text;
			this._scrollLength = 0;
		}

		// New content needs a new measuring pass. For centred layouts the window y and stored line
		// centres came from the old text, so they are reset before remeasuring.
		if(_lastContent != this.Content.text)
		{
			_firstPassDone = false;
			if(Alignment == TextAlignment.Center || AlignmentInMiddle)
			{
				this.RenderWindow.WindowParams.y = _initialY;
				this._spaceCenter = new Dictionary<int, float>();
			}

			if(HandleTextStyle)
			{
				this.Content.text = GameFlow.TextProcessor.HandleTextStyle(this.Content.text);
			}

			// The processed text is stored, so on the next frame the content matches and is not
			// processed again.
			_lastContent = this.Content.text;
		}

		this.FancyLabel(this.RenderWindow.WindowParams, this.Content.text, NormalFont, BoldFont, ItalicFont, this.Alignment);

		return true;
	}

	/// <summary>
	/// Splits text into pages of numberOfLinesByDivision wrapped lines, measuring words with the
	/// label style against the window width less 5 pixels. Tags are stripped for measuring but kept
	/// in the pages by mapping tag-free lengths back to tagged lengths. A token equal to
	/// CompanionEventsXML.END_CONVERSATION_LINE ends the page early and sets forceChangePageFound,
	/// which this method only ever sets to true.
	/// </summary>
	public List<string> DispatchTextLineByLine(string text, int numberOfLinesByDivision, ref bool forceChangePageFound)
	{
		// Whitespace is collapsed so splitting on ' ' yields words, and the player's name is put
		// in so its real width is measured; cut pages turn it back into the tag.
		text = PreProcessText(text);

		Debug.Log("text : " + text);
		List<string> texts = new List<string>();

		string computedString = string.Empty;
		float lineSize = 0f;
		float maxLineSize = this.RenderWindow.WindowParams.width - 5;

		int computedLinesCount = 0;
		string computedResult = string.Empty;

		// Maps each position in the tag-free text to the length of the tags removed just after it,
		// so a page length counted without tags can be turned back into a length in the full text;
		// e.g. "a<b>c" stores 0 -> 3.
		Dictionary<int, int> htmlTagIncreseSizeByIndex = new Dictionary<int, int>();

		// Make a temporary string that is the same as text, but without html tags,
		// and keep, for the index just before each removed tag, the length of that tag

		int tagStartIndex = -1;
		int tagEndIndex = -1;
		int lineStartIndex = 0;
		int onlyTextStartIndex = 0;

		string tempOnlyText = string.Copy(text);

		GUIStyle textStyle = GetFontStyle();

		// Each loop removes the first remaining tag. Because earlier tags are already gone,
		// tagStartIndex - 1 is the tag-free position of the character before this tag; adjacent
		// tags add up under one key, so "a<b><i>c" stores 0 -> 6, and a tag at the very start uses
		// key -1.
		tagStartIndex = tempOnlyText.IndexOf("<");
		while(tagStartIndex != -1)
		{
			tagEndIndex = tempOnlyText.IndexOf(">");

			// An unmatched '<' stops the stripping; the rest stays in the measured text as
			// ordinary characters.
			if(tagEndIndex == -1)
			{
				break;
			}

			if(!htmlTagIncreseSizeByIndex.ContainsKey(tagStartIndex - 1))
			{
				htmlTagIncreseSizeByIndex.Add (tagStartIndex - 1, (tagEndIndex - tagStartIndex + 1));
			}
			else
			{
				htmlTagIncreseSizeByIndex[tagStartIndex - 1] += (tagEndIndex - tagStartIndex + 1);
			}
			
			tempOnlyText = tempOnlyText.Remove(tagStartIndex, tagEndIndex - tagStartIndex + 1);

			tagStartIndex = tempOnlyText.IndexOf("<");		
		}
				
		string[] tokens = tempOnlyText.Split(' ');

		foreach (string token in tokens)
		{
			// No html tags since we removed them
			bool isChangeLine = token == CompanionEventsXML.END_CONVERSATION_LINE;

			float computeX = GetTextWidth(textStyle, token);

			forceChangePageFound = forceChangePageFound || isChangeLine;

			// A word joins the current line while line width plus word width plus 2 pixels stays
			// under the limit; a break token never joins.
			if(!isChangeLine &&  lineSize + computeX + 2 < maxLineSize)
			{
				computedString = computedString + token + " ";
			}
			else
			{
				// The current line is full or a break was forced, so it counts as one finished
				// line.
				computedLinesCount ++;

				if(isChangeLine || computedLinesCount >= numberOfLinesByDivision)
				{
					// finalString is the page's tag-free text with its trailing space; dropping
					// that space gives its length, and adding every tag recorded from just before
					// the page to its last character converts it to a tagged length. For example a
					// page "ab cd " gives 5, and a 3-character tag after 'b' makes it 8.
					string finalString = computedResult + computedString;
					int indexToUse = finalString.Length - 1; 
					int completeStringWithHTagsLength = indexToUse;

					for(int i = onlyTextStartIndex - 1; i < onlyTextStartIndex + indexToUse; ++i)
					{
						if(htmlTagIncreseSizeByIndex.ContainsKey(i))
						{
							completeStringWithHTagsLength += htmlTagIncreseSizeByIndex[i];
						}
					}

					// One leading space in the tagged text is skipped so a page does not start
					// with it; the page length does not include it.
					if(lineStartIndex < text.Length && text[lineStartIndex] == ' ')
					{
						lineStartIndex++;
					}

					string newLine  = text.Substring(lineStartIndex, completeStringWithHTagsLength);
					// The real player name put in by PreProcessText is turned back into the tag,
					// and break tokens are removed.
					newLine = newLine.Replace(GameGlobals.CharacterInfos.PlayerInfos.Character.Name, "<PlayerName>");
					texts.Add( newLine.Replace(CompanionEventsXML.END_CONVERSATION_LINE, string.Empty));
					lineStartIndex += completeStringWithHTagsLength;
					// Both cursors advance: lineStartIndex in the tagged text, onlyTextStartIndex
					// in the tag-free text including the trailing space.
					onlyTextStartIndex += finalString.Length;

					computedLinesCount = 0;
					computedResult = string.Empty;
				}
				else
				{
					// The line is finished but the page is not full yet, so the line is held until
					// enough lines are gathered.
					computedResult += computedString;
				}

				// The word that did not fit opens the next line; a break token opens it too and is
				// removed from the page text later.
				computedString = token + " ";
			}
			
			// Width is measured on the whole line string, so spaces count as drawn.
			lineSize = GetTextWidth(textStyle, computedString);
		}

		// Whatever follows the last cut becomes the final page, unless the pending line holds only
		// a single space.
		if(computedString != " ")
		{
			texts.Add(text.Substring(lineStartIndex).Replace(CompanionEventsXML.END_CONVERSATION_LINE, string.Empty));
		}

		// Colour tags are balanced page by page in order, each page reopening the colour left open
		// by the one before.
		string prevColorCommand = string.Empty;
		for(int i = 0; i < texts.Count; i ++)
		{
			texts[i] = CheckForMissingColorTextStyle(texts[i], ref prevColorCommand);
		}
		return texts;
	}

	/// <summary>
	/// If the previous page left a colour open, its tag body is reopened first. Openings
	/// '&lt;color' and closings '&lt;/color' are counted; if openings outnumber closings, one
	/// closing tag is appended and the last opening's body is handed on. For example
	/// "a&lt;color=red&gt;b" becomes "a&lt;color=red&gt;b&lt;/color&gt;", and a next page "c"
	/// becomes "&lt;color=red&gt;c".
	/// </summary>
	string CheckForMissingColorTextStyle(string text, ref string startCommandLeft)
	{
		if(startCommandLeft != string.Empty)
		{
			text = string.Format("<{0}>{1}", startCommandLeft, text);
			startCommandLeft = string.Empty;
		}

		List<int> colorStartIndexes = new List<int>();
		List<int> colorEndIndexes = new List<int>();
		int indexFound = 0;
		string colorCommand = "color";

		// Every '<' is visited; the length checks keep each Substring inside the text.
		while((indexFound = text.IndexOf('<', indexFound)) != -1)
		{
			if(text.Length > indexFound + colorCommand.Length && text.Substring(indexFound + 1, colorCommand.Length) == colorCommand)
			{
				colorStartIndexes.Add(indexFound);
			}
			else if(text.Length > indexFound + colorCommand.Length + 1 && text.Substring(indexFound + 1, colorCommand.Length + 1) == "/" + colorCommand)
			{
				colorEndIndexes.Add(indexFound);
			}

			indexFound ++;
		}

		List<string> colorValues = new List<string>();
		foreach(int i in colorStartIndexes)
		{
			colorValues.Add(text.Substring(i+1, text.IndexOf(">", i) - i - 1));
		}

		List<string> colorValuesEnds = new List<string>();
		foreach(int i in colorEndIndexes)
		{
			colorValuesEnds.Add(text.Substring(i+1, text.IndexOf(">", i) - i - 1));
		}

		if(colorValues.Count > colorValuesEnds.Count)
		{
			text = text + string.Format("</{0}>", colorCommand);
			startCommandLeft = colorValues[colorStartIndexes.Count-1];
		}

		return text;
	}

	/// <summary>
	/// Clearing the copy makes the next Draw restart the reveal after the label is enabled again.
	/// </summary>
	void OnDisable()
	{
		this._scrollingText = null;
	}

	void Awake()
	{
		base.Awake();
		
		if (this.NormalFont == null)
		{
			this.NormalFont = this.Style.font;
		}

		if (this.BoldFont == null)
		{
			this.BoldFont = this.Style.font;
		}

		if (this.ItalicFont == null)
		{
			this.ItalicFont = this.Style.font;
		}

		// Set the original color of the GUILabel
		this._originalColor = this.Style.normal.textColor;
	}

	int HexStringToInt(string hexString)
	{
		int sum = 0;
		int factor = 1;
		hexString = hexString.ToUpper();
		char[] charArray = hexString.ToCharArray(0, hexString.Length);
		
		for (int i = hexString.Length - 1; i >= 0; i--)
		{
			int value = 0;
			if (charArray[i] >= '0' && charArray[i] <= '9')
			{
				value = charArray[i] - '0';
			}
			else if (charArray[i] >= 'A' && charArray[i] <= 'F')
			{
				value = (charArray[i] - 'A') + 10;
			}
			else
			{
				return -1;
			}
			
			sum = sum + value * factor;
			factor = factor * 16;
		}
		
		return sum;
	}
	
	/// <summary>
	/// Without a custom style, the skin's textArea style is used.
	/// </summary>
	public override void UpdateStyle(GUISkin skin)
	{
		if (!this.CustomStyle)
		{
			this.Style = skin.textArea;
		}
	}

	/// <summary>
	/// Picks font unless it is null, then defaultFont; a missing bold, italic or indexed font
	/// therefore renders in the normal font.
	/// </summary>
	private void NewFont(out Font newFont, Font font, Font defaultFont)
	{
		newFont = font != null ? font : defaultFont;
	}

	// The value of a colour tag "<color=RRGGBBAA>": eight hex digits from index on; anything else
	// gives the label's own colour.
	private void NewColor(string text, int index, out Color newColor)
	{
		uint rgba;
		if (index + 8 > text.Length || !uint.TryParse(text.Substring(index, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
		{
			newColor = this._originalColor;
			return;
		}
		// The eight digits split into bytes from the high end: "FF8000FF" gives red 1, green
		// 128/255, blue 0 and alpha 1.
		newColor = new Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xff) / 255f, ((rgba >> 8) & 0xff) / 255f, (rgba & 0xff) / 255f);
	}

	/// <summary>
	/// Lays out the whole text in one pass. Each loop handles either one tag starting with '&lt;'
	/// or one word of plain text up to the next space or tag. Words gather in computedString until
	/// the line overflows or a tag or the text end follows, then are written with the current
	/// alignment. Tags change the font, colour, alignment or pen position, or draw icons, rules and
	/// FText blocks directly.
	/// </summary>
	private void FancyLabel(Rect areaRect, string text, Font normalFont, Font boldFont, Font italicFont, TextAlignment alignment )
	{
		// Each pass starts over: normal line height, zero revealed characters, pen at the area's
		// top left and no icon on the line.
		this._currentLineHeight = this.LineHeight;
		string computedString = string.Empty;
		this._currentScrollingCharacters = 0; // Use in scrolling text

		int startTextIndex = 0;
		int textEndIndex = 0;
		
		bool bGameTextFinished = false; // True if the reading of the text if finished
		bool isSpacePlaceToTokenize = false; // True if there is a space between two segments of text
		
		Font currentFont = normalFont; // Current font used
		Color textColor = new Color(this._originalColor.r, this._originalColor.g, this._originalColor.b, this._originalColor.a);
		
		this._currentX = areaRect.xMin;
		this._currentY = areaRect.yMin;
		this._tempIconCurrentY = -1;
		this._nextLineY = areaRect.yMin;

		// Scrolling definition
		if (this.ScrollSpeed > 0)
		{
			// The reveal count grows with frame time, so at ScrollSpeed 30 about 30 characters
			// appear per second.
			this._scrollLength += ScrollSpeed * Time.deltaTime;
		}
		else
		{
			// A very large count means every character is drawn.
			this._scrollLength = 9999999f;
		}

		string saveLastSpace = " ";

		// A malformed tag usually fails in Substring or int.Parse; the exception ends the layout
		// for this pass, is logged, and the steps after the try still run.
		try
		{
			while (!bGameTextFinished)
			{
				// The current segment runs to just before the next '<', or to the end of the text
				// when there is none.
				int tagStartIndex = text.IndexOf("<", startTextIndex);
				
				// No new tag found anymore
				if (tagStartIndex == -1)
				{
					bGameTextFinished = true;
					textEndIndex = text.Length - 1;
				}
				// New tag found
				else
				{
					textEndIndex = tagStartIndex - 1;
				}
				
				int tempIndex = startTextIndex;
				
				// If it is the start of the text
				if (text != string.Empty && text.Substring(startTextIndex, 1) == "<")
				{
					computedString = string.Empty;
					
					// Tags are chosen by the character after '<', ignoring case, then by further
					// characters at fixed offsets; each case moves startTextIndex past the exact
					// length of its tag.
					switch (text.Substring(startTextIndex + 1, 1).ToLower())
					{
						// Format Text
						case "*":
							this.FormatText(ref text, ref startTextIndex, textColor, currentFont, areaRect);
							break;
						
						// Ending Style Tag
						case "/":
							char endingStyleTag = text.Substring(startTextIndex + 2, 1).ToLower()[0];
							switch (endingStyleTag)
							{
								// Italic or bold or custom font
								case 'b':
								case 'i':
								case 'f':
									// Closing a bold, italic or font tag always returns to the
									// normal font, not to the font in use before the tag.
									this.NewFont(out currentFont, normalFont, normalFont);
									startTextIndex += 4;
									break;
								
								// Alignment tag
								case 'a':
									// Closing an alignment tag returns to left alignment with no
									// right margin.
									this.Alignment = TextAlignment.Left;
									this._instantAlign = false;
									this._alignmentSpace = 0;
									startTextIndex += 4;
									break;

								// Color tag
								case 'c':
									textColor = this._originalColor;
									startTextIndex += 8;
									break;
							}
							break;
						
						// Bold or break line
						case "b":
							char boldOrBreakChar = text.Substring(startTextIndex + 2, 1).ToLower()[0];
							
							switch (boldOrBreakChar)
							{
								// True new break line
								case 'r':
									
									isSpacePlaceToTokenize = false;
									
									this._currentX = areaRect.xMin;
									
									// A ':' at offset 3 means a two-digit height follows for this
									// break only, in a 7-character tag; a plain break is 4. On a
									// line without icons, "<br:40>" moves down 40, then ChangeLine
									// restores LineHeight.
									char charSpecialBreak = text.Substring(startTextIndex + 3, 1).ToLower()[0];
									
									// Special break space
									if (charSpecialBreak == ':')
									{
										this._currentLineHeight = int.Parse(text.Substring(startTextIndex + 4, 2));
										this.ChangeLine();
										startTextIndex += 7;
									}
									// Normal break
									else
									{
										this.ChangeLine();
										startTextIndex += 4;
									}
									
									break;
								
								// Bold
								case '>':
									this.NewFont(out currentFont, boldFont, normalFont);
									startTextIndex += 3;
									break;
							}
							break;
						
							
						// Font
						case "f":
							// Font number
							int fontNumber = int.Parse(text.Substring(startTextIndex + 2, 1), CultureInfo.InvariantCulture);
							
							if (fontNumber < this.TextFonts.Count)
							{
								this.NewFont(out currentFont, this.TextFonts[fontNumber], normalFont);
							}
							
							startTextIndex += 4;
							break;


						// Tabulation
						case "t":
							// The character at offset 3 decides between the two tab forms; both
							// jump right only.
							string tabulationChar = text.Substring(startTextIndex + 3, 1).ToLower();
							
							// <t:.*> mean to set a tabulation at * on the screen * is the number of screen division * can be from 1 to 4
							if (tabulationChar == ".")
							{
								int divisionNumber = int.Parse(text.Substring(startTextIndex + 4, 1), CultureInfo.InvariantCulture);
								// "<t:.N>" jumps to the start of the last Nth of the width: with
								// xMax 400 and N 4 the x becomes 300. Tabs only move forward.
								float calculatedXPosition = areaRect.xMax - (areaRect.xMax / divisionNumber);
								
								// <t:.*> The tab can only go forward not backward if the current x has passed the place where the tab should be
								if (this._currentX < calculatedXPosition)
								{
									this._currentX = calculatedXPosition;
								}
								
								startTextIndex += 6;
							}
							// <t:*> Same as above buth * is the * part of the screen * can be from 1 to 5
							else
							{
								// "<t:N>" jumps to xMax divided by N, so with xMax 400 and N 2 the
								// pen moves to x 200.
								int divisionNumber = int.Parse(text.Substring(startTextIndex + 3, 1), CultureInfo.InvariantCulture);
								float calculatedXPosition = areaRect.xMax / divisionNumber;
								if (this._currentX < calculatedXPosition)
								{
									this._currentX = calculatedXPosition;
								}
								
								startTextIndex += 5;
							}
							break;
						
						// Line
						case "l":
							// The five characters after '<' tell "line:", with a two-digit height,
							// from the plain "<line>".
							string charCheck = text.Substring(startTextIndex + 1, 5).ToLower();
							// <line:*>
							if (charCheck == "line:")
							{
								// The rule sits in the middle of a band of the given height below
								// the new line, half above and half below, drawn 1 pixel high and
								// 25 pixels narrower than the area, tinted gray with TextureLine
								// as background.
								int lineHeight = int.Parse(text.Substring(startTextIndex + 6, 2));
								isSpacePlaceToTokenize = false;
								this._currentX = areaRect.xMin;
								this._currentLineHeight = lineHeight;
								this.ChangeLine();
								
								this._currentY += lineHeight * 0.5f;
								GUIStyle lineStyle = new GUIStyle();
								lineStyle.normal.background = (Texture2D) this.TextureLine;
								Rect lineRect = new Rect(areaRect.xMin, this._currentY, areaRect.width - 25,1);

								// GUI.color is global, so it is set back to white after the rule.
								GUI.color = Color.gray;
								this.DrawLabel(lineRect, new GUIContent(), lineStyle);
								GUI.color = Color.white;
								this._currentY += lineHeight * 0.5f;
								startTextIndex += 9;
							}
							// <line>
							else
							{
								// The plain form leaves an empty line first, then uses a band of
								// LineHeight.
								isSpacePlaceToTokenize = false;
								this._currentX = areaRect.xMin;
								this.ChangeLine();
								this.ChangeLine();
								
								this._currentY += LineHeight * 0.5f;
								GUIStyle lineStyle = new GUIStyle();
								lineStyle.normal.background = (Texture2D) this.TextureLine;
								Rect lineRect = new Rect(areaRect.xMin, this._currentY, areaRect.width - 25,1);

								GUI.color = Color.gray;
								this.DrawLabel(lineRect, new GUIContent(), lineStyle);
								GUI.color = Color.white;
								this._currentY += LineHeight * 0.5f;
								startTextIndex += 6;
							}
							break;
						
						// Alignment
						case "a":
							// A five-character tag by default; the character at offset 3 picks
							// centre ('c') or right ('r'), anything else keeps the current
							// alignment, and instant alignment is set in every case.
							int currentIndex = 5;
							string alignmentChar = text.Substring(startTextIndex + 3, 1).ToLower();
							
							if (alignmentChar == "c")
							{
								Alignment = TextAlignment.Center;
							}
							else if (alignmentChar == "r")
							{
								Alignment = TextAlignment.Right;
							}
							
							this._instantAlign = true;
							
							// When "space =" follows at offset 5, a three-digit margin is read at
							// offset 13 and the tag is 17 characters; an unparsable margin keeps
							// the previous one.
							if (text.Length > startTextIndex + 13)
							{
								string space = text.Substring(startTextIndex + 5, 7).ToLower();
								if (space == "space =")
								{
									int currentSpace = 0;
									string stringSpace = text.Substring(startTextIndex + 13, 3);
									if (int.TryParse (stringSpace, out currentSpace))
									{
										this._alignmentSpace = currentSpace;
									}
									currentIndex = 17;
								}
							}
							
							startTextIndex += currentIndex;
							break;
						
						// Icon or Italic
						case "i":
							// After "<i", '>' means italic and 'c' an icon tag, whose character at
							// offset 6 picks the form: '=' an indexed icon, 'i' an indexed icon
							// with custom size, 'p' an icon loaded by path.
							string iconPicturecharCheck = text.Substring(startTextIndex + 2, 1).ToLower();
							switch (iconPicturecharCheck)
							{
								// Icons
								case "c":
									// Icon from dict <ic = \d{2} >
									if (text.Substring(startTextIndex + 6, 1) == "=")
									{
										// The two digits at offset 8 are one-based, so 01 selects
										// IconTextures[0]; the tag is 11 characters.
										int iconIndex = int.Parse(text.Substring(startTextIndex + 8, 2), CultureInfo.InvariantCulture) - 1;
										this.SetIcon((Texture2D) this.IconTextures[iconIndex], this._iconSizeX, this._iconSizeY, areaRect);
										
										// On a drawing pass, reaching the reveal count returns
										// from the method at once, so the rest of the text and the
										// height and centring steps after the loop are skipped
										// this frame.
										if (this._firstPassDone && this._currentScrollingCharacters >= (int) this._scrollLength)
										{
											return;
										}
										startTextIndex += 11;
									}
									// Icon from dict with a custom size
									else if (text.Substring(startTextIndex + 6, 1) == "i")
									{
										// A two-digit one-based index sits at offset 14, a
										// three-digit width at 24 and height at 28; the inline
										// form is 32 characters.
										int texIndex = int.Parse(text.Substring(startTextIndex + 14, 2), CultureInfo.InvariantCulture) - 1;

										int customIconSizeX = int.Parse(text.Substring(startTextIndex + 24, 3), CultureInfo.InvariantCulture);

										int customIconSizeY = int.Parse(text.Substring(startTextIndex + 28, 3), CultureInfo.InvariantCulture);
										
										// "align" at offset 32 places the icon by itself at the
										// centre or right of the area, chosen by the character at
										// offset 40; the tag is then 47 or 46 characters.
										if (text.Length >= startTextIndex + 32 + 5 && text.Substring(startTextIndex + 32, 5) == "align")
										{
											this._currentX = areaRect.xMin;
											Rect iconRect = new Rect(0, 0, 0, 0);
											
											// Same sentence for icon alignment 
											if (text.Substring(startTextIndex + 40, 1) == "c")
											{
												// Half of the width left beside the icon: area width
												// 300 and icon 100 put it 100 from the left edge.
												float center = ((areaRect.width - customIconSizeX) / 2);

												GUIStyle iconStyle = new GUIStyle();
												iconStyle.normal.background = (Texture2D)this.IconTextures[texIndex];

												float tempY = this._currentY;
												
												if (this._tempIconCurrentY != -1)
												{
													tempY = this._tempIconCurrentY;
												}
												
												iconRect = new Rect(areaRect.xMin + center, tempY, customIconSizeX, customIconSizeY);
												
												this.DrawLabel(iconRect, new GUIContent(), iconStyle);
												
												startTextIndex += 47;
											}
											// Right alignment
											else if (text.Substring(startTextIndex + 40, 1) == "r")
											{
												GUIStyle iconStyle = new GUIStyle();
												iconStyle.normal.background = (Texture2D)this.IconTextures[texIndex];
												
												float tempY = this._currentY;
												
												if (this._tempIconCurrentY != -1)
												{
													tempY = this._tempIconCurrentY;
												}
												
												iconRect = new Rect(areaRect.xMax - (customIconSizeX), tempY, customIconSizeX, customIconSizeY);
												
												this.DrawLabel(iconRect, new GUIContent(), iconStyle);
												
												startTextIndex += 46;
											}
											
											
											// The first icon on a line fixes the line's top and
											// bottom, and the pen moves so a LineHeight-high line
											// sits at the icon's middle: icon 60 high and
											// LineHeight 20 move it down 20.
											if (this._tempIconCurrentY == -1)
											{
												this._tempIconCurrentY = this._currentY;
												this._nextLineY = this._currentY + iconRect.height;
												this._currentY += (iconRect.height / 2) - (this.LineHeight / 2);

											}
											else
											{
												if (this._tempIconCurrentY + iconRect.height + this.LineHeight > this._nextLineY)
												{
													this._nextLineY = this._tempIconCurrentY + iconRect.height;
												}
												
												// For later icons the pen is set against this icon's
												// middle.
												this._currentY = (iconRect.yMin + (iconRect.height / 2)) - (this.LineHeight / 2);
											}
											
											// An aligned icon counts as one revealed character;
											// the pen's x stays at the left edge.
											this._currentScrollingCharacters++;
											
											if (this._firstPassDone && this._currentScrollingCharacters >= (int) this._scrollLength)
											{
												return;
											}
										}
										else
										{
											this.SetIcon((Texture2D) this.IconTextures[texIndex], customIconSizeX, customIconSizeY, areaRect);
											
											if (this._firstPassDone && this._currentScrollingCharacters >= (int) this._scrollLength)
											{
												return;
											}

											startTextIndex += 32;
										}
									}
									// Icon from load
									else if (text.Substring(startTextIndex + 6, 1) == "p")
									{
										// The path runs from offset 15 to one character before
										// "size ="; the two three-digit sizes sit 7 and 11 after
										// "size =", and the tag ends 15 after it.
										int iconLoadTagIndex = text.IndexOf("size =", startTextIndex + 15);
										string iconPath = text.Substring(startTextIndex + 15, iconLoadTagIndex - (startTextIndex + 16));
										
										int iconSizeX = int.Parse(text.Substring(iconLoadTagIndex + 7, 3), CultureInfo.InvariantCulture);
										int iconSizeY = int.Parse(text.Substring(iconLoadTagIndex + 11, 3), CultureInfo.InvariantCulture);
										
										// If the icon bank returns nothing, no icon is drawn but
										// the tag is still skipped.
										if (GameFlow.IconBankManager.GetItemIcon(iconPath) != null)
										{
											this.SetIcon(GameFlow.IconBankManager.GetItemIcon(iconPath), iconSizeX, iconSizeY, areaRect);
											
											if (this._firstPassDone && this._currentScrollingCharacters >= (int) this._scrollLength)
											{
												return;
											}
										}
										
										startTextIndex += iconLoadTagIndex + 15 - startTextIndex;
									}
									break;

								// Italic
								case ">":
									this.NewFont(out currentFont, italicFont, normalFont);
									startTextIndex += 3;
									break;
							}
							break;

						// Color
						case "c":
							// Hex digits start at offset 7 of the 16-character "<color=RRGGBBAA>"
							// tag.
							this.NewColor(text, startTextIndex + 7, out textColor);
							startTextIndex += 16;
							break;
						
						// Tags Stuff
						case "p":
						
							// Player tags draw text themselves, so they take a fresh style with
							// the current colour and font; the character at offset 7 separates
							// PlayerName from PlayerGender.
							GUIStyle tempStyle = this.GetFontStyle();
							
							string pCheck = text.Substring(startTextIndex + 7, 1).ToLower();
							
							tempStyle.normal.textColor = textColor;
							tempStyle.font = currentFont;
							
							switch (pCheck)
							{
							// PlayerName
							case "n":

								// Compared without case; a mismatch is logged and two characters
								// are skipped, so the rest of the tag is laid out as text.
								if (String.Compare(text.Substring(startTextIndex, 12), "<PlayerName>", true) != 0)
								{
									GameFlow.LogError("The HTML tag " + text.Substring(startTextIndex, 11) + " is not correct");
									startTextIndex += 2;
								}
								else
								{
									// Only with a room user and a connection is the name drawn,
									// after a pending space if any, and the pen moves past it;
									// otherwise the tag produces nothing.
									if (GameFlow.RoomManager != null && GameFlow.RoomManager.UserID != -1 && GameGlobals.Connection != null)
									{
										string newString = string.Empty;
										
										if (isSpacePlaceToTokenize)
										{
											newString = " ";
										}
										
										newString += GameGlobals.Connection.ClientState.Player.Character.Name;
										
										this.WriteText(areaRect, newString, tempStyle);
										
										this._currentX += this.GetTextWidth(tempStyle, newString);
										isSpacePlaceToTokenize = false;
										
										// A pending space is set when the character at offset 13
										// is not a space.
										if (newString.Length > 0 && startTextIndex + 13 < text.Length && text.Substring(startTextIndex + 13, 1) != " ")
										{
											isSpacePlaceToTokenize = true;
										}
									}
									
									startTextIndex += 12;
									break;
								}
								break;
								
								// Player gender HTML tag
							case "g":
								if (String.Compare(text.Substring(startTextIndex, 14), "<PlayerGender>", true) != 0)
								{
									GameFlow.LogError("The HTML tag " + text.Substring(startTextIndex, 13) + " is not correct");
									startTextIndex += 2;
								}
								else
								{
									if (GameFlow.RoomManager != null && GameFlow.RoomManager.UserID != -1 && GameGlobals.Connection != null)
									{
										string newString = string.Empty;
										
										if (isSpacePlaceToTokenize)
										{
											newString = " ";
										}
										
										// Gender 0 writes "boy" and 1 "girl"; any other value
										// writes only the pending space, if any.
										if (GameGlobals.Connection.ClientState.Player.Character.Gender == 0)
										{
											newString += "boy";
										}
										else if (GameGlobals.Connection.ClientState.Player.Character.Gender == 1)
										{
											newString += "girl";
										}
										this.WriteText(areaRect, newString, tempStyle);
										
										this._currentX += this.GetTextWidth(tempStyle, newString);
										isSpacePlaceToTokenize = false;
										
										if (newString.Length > 0 && text.Substring(startTextIndex + 14, 1) != " ")
										{
											isSpacePlaceToTokenize = true;
										}
									}
									
									startTextIndex += 14;
									break;
								}
								break;
						
							default:
								GameFlow.LogError("The HTML tag " + text.Substring(startTextIndex, 10) + " is not correct");
								startTextIndex += 2;
								break;
						}
						break;

					// An unknown tag letter leaves startTextIndex unchanged; the progress check at
					// the end of the loop then skips the '<', and the tag's other characters are
					// laid out as plain text.
					default:
						break;
					}
				}
				// Normal text
				else
				{
					// Each word gets a fresh style with the current font and colour, so alignment
					// set on one piece does not carry over.
					GUIStyle tempStyle = this.GetFontStyle();
					
					tempStyle.font = currentFont;
					tempStyle.normal.textColor = textColor;
					// Correction bug quand il y a un tag pour style pour emphase (bold, italique, etc.)
					if (currentFont == this.BoldFont)
					{
						// Only the bold font is drawn without the 5-pixel downward content offset
						// every other font gets.
						tempStyle.contentOffset = new Vector2(0, 0);
					}
					else
					{
						tempStyle.contentOffset = new Vector2(0, 5);
					}
					
					// Check spaces at the beginning and end of the string
					while (true)
					{
						// Leading spaces are skipped and remembered as a pending space; the first
						// space inside the segment ends the piece, that space included, and
						// bGameTextFinished is cleared because text follows. For "  hello world"
						// the piece is "hello " and the next loop starts at "world".
						int spaceIndex = text.IndexOf(" ", startTextIndex, (textEndIndex - startTextIndex + 1));
						
						if (spaceIndex == -1)
						{
							break;
						}
						
						if (spaceIndex == startTextIndex)
						{
							startTextIndex++;
							isSpacePlaceToTokenize = true;
						}
						else
						{
							textEndIndex = spaceIndex;
							bGameTextFinished = false;
							break;
						}
					}
					
					// Add or remove the space for the next word
					if (isSpacePlaceToTokenize)
					{
						saveLastSpace = " ";
						isSpacePlaceToTokenize = false;
					}
					
					string text_piece = text.Substring(startTextIndex, textEndIndex - startTextIndex + 1);
					
					saveLastSpace += text_piece;
					
					// Check if we must break the line or not
					GUIContent curContent = new GUIContent(computedString + text_piece);

					// The pending line plus this piece is measured from the pen to see whether it
					// still fits before xMax.
					Vector2 size = tempStyle.CalcSize(curContent);
					Rect fullTextBoundaries = new Rect(this._currentX, this._currentY, size.x, size.y);

					// Overflow: the pending line is written where it started and the pen moves to
					// a new line. If the piece is the last before a tag or the text end it is
					// written at once; otherwise it opens the new pending line.
					if (fullTextBoundaries.xMax > areaRect.xMax)
					{
						// New line!
						if (Alignment == TextAlignment.Center)
						{
							this.WriteTextCenter(areaRect, computedString, tempStyle);
						}
						else if (Alignment == TextAlignment.Right)
						{
							this.WriteTextRight(areaRect, computedString, tempStyle);
						}
						else
						{
							this.WriteText(areaRect, computedString, tempStyle);
						}
						
						computedString = string.Empty;
						this._currentX = areaRect.xMin;
						this.ChangeLine();
						
						// End of the title
						if (textEndIndex == text.Length - 1 || textEndIndex == tagStartIndex - 1)
						{
							if (Alignment == TextAlignment.Center)
							{
								this.WriteTextCenter(areaRect, text_piece, tempStyle);
							}
							else if (Alignment == TextAlignment.Right)
							{
								this.WriteTextRight(areaRect, text_piece, tempStyle);
							}
							else
							{
								this.WriteText(areaRect, text_piece, tempStyle);
							}
							
							curContent = new GUIContent(text_piece);
							size = tempStyle.CalcSize(curContent);
							fullTextBoundaries = new Rect(this._currentX, this._currentY, size.x, size.y);
							
							// When a tag follows, the pen stays on this line past the piece plus
							// one space width so the tag's output follows it; at the text end the
							// pen returns left and any icon line is closed.
							if (textEndIndex == tagStartIndex - 1)
							{
								this._currentX += fullTextBoundaries.width + _spaceWidth;
							}
							else
							{
								this._currentX = areaRect.xMin;

								if (this._tempIconCurrentY != -1)
								{
									this._tempIconCurrentY = -1;
									this._currentY = this._nextLineY;
								}
							}
						}
					}
					else if (textEndIndex == text.Length - 1 || textEndIndex == tagStartIndex - 1)
					{
						// The piece fits and ends the segment, so the pending line with it is
						// written now: pending "Hello " and piece "world" at the text end are
						// drawn as "Hello world".
						computedString += text_piece;
						text_piece = string.Empty;
						if (Alignment == TextAlignment.Center)
						{
							this.WriteTextCenter(areaRect, computedString, tempStyle);
						}
						else if (Alignment == TextAlignment.Right)
						{
							this.WriteTextRight(areaRect, computedString, tempStyle);
						}
						else
						{
							this.WriteText(areaRect, computedString, tempStyle);
						}
						
						if (textEndIndex == tagStartIndex - 1)
						{
							this._currentX += fullTextBoundaries.width + _spaceWidth;
						}
						else
						{
							this._currentX = areaRect.xMin;

							if (this._tempIconCurrentY != -1)
							{
								this._tempIconCurrentY = -1;
								this._currentY = this._nextLineY;
							}
						}
						
						computedString = string.Empty;
					}

					// Draw text
					computedString += text_piece;

					// A piece ending with a space leaves a pending space for whatever follows.
					if (text_piece.Length > 0 && text_piece[text_piece.Length - 1] == ' ')
					{
						isSpacePlaceToTokenize = true;
					}

					startTextIndex = textEndIndex + 1;
				}

				saveLastSpace = string.Empty;
				
				if (startTextIndex >= text.Length)
				{
					bGameTextFinished = true;
				}
				
				// A step that did not move the index still moves on by one character, so the loop
				// always advances.
				if (tempIndex >= startTextIndex)
				{
					startTextIndex++;
				}
			}
		}
		catch (Exception exception)
		{
			Debug.Log("An error happened during the draw sequence for text : " + text + "........" + exception.Message + " " + exception.StackTrace);
		}

		// The count is capped at what this pass laid out, so 120 laid-out characters with a count
		// of 500 bring it back to 120.
		if ((int) this._scrollLength > this._currentScrollingCharacters)
		{
			this._scrollLength = (float) this._currentScrollingCharacters;
		}

		// For centred text, the last line's leftover space is recorded as its centring offset.
		if (this.Alignment == TextAlignment.Center)
		{
			this.EndText(areaRect);
		}

		// With the last line's top at 140, area top 100 and LineHeight 20, TextHeight is 60.
		this._textHeight = this._currentY - areaRect.yMin + LineHeight;

		// Vertical centring places the window on the measuring pass, counted from _initialY so the
		// shift does not add up across passes or texts.
		if(!_firstPassDone && AlignmentInMiddle)
		{
			// A window 200 high with text 80 high ends up at _initialY plus 60.
			this.RenderWindow.WindowParams.y = _initialY + (this.RenderWindow.WindowParams.height / 2) - (this._textHeight / 2);
		}

		// From now on DrawLabel draws, until a content change clears the flag.
		this._firstPassDone = true;
	}

	/// <summary>
	/// Draws one inline icon at the pen on the same top as earlier icons on this line, wrapping
	/// when it would pass the right edge. The pen then moves past the icon plus
	/// PIXEL_OFFSET_AFTER_IMAGE, the icon counts as one revealed character, and _nextLineY tracks
	/// where the next line starts.
	/// </summary>
	private void SetIcon(Texture2D icon, int iconSizeX, int iconSizeY, Rect areaRect)
	{
		GUIStyle iconStyle = new GUIStyle();
		iconStyle.normal.background = icon;
		
		float tempY = this._currentY;

		if (this._tempIconCurrentY != -1)
		{
			tempY = this._tempIconCurrentY;
		}
		
		Rect iconRect = new Rect(this._currentX, tempY, iconSizeX, iconSizeY);
		
		if (iconRect.xMax > areaRect.xMax)
		{
			this._currentX = areaRect.xMin;
			this.ChangeLine();
			iconRect.x = this._currentX;
			iconRect.y = this._currentY;
		}

		this.DrawLabel(iconRect, new GUIContent(), iconStyle);

		this._currentX += iconRect.width + PIXEL_OFFSET_AFTER_IMAGE;
		
		if (this._tempIconCurrentY == -1)
		{
			this._tempIconCurrentY = this._currentY;
			this._nextLineY = this._currentY + iconRect.height;
		}
		else if (this._tempIconCurrentY + iconRect.height + this.LineHeight > this._nextLineY)
		{
			// The stored bottom becomes this icon's bottom whenever that plus one LineHeight lies
			// below it: at top 100, a 40-high then a 60-high icon give 160, since 180 exceeds 140.
			this._nextLineY = this._tempIconCurrentY + iconRect.height;
		}

		this._currentScrollingCharacters++;
	}

	private void EndText(Rect areaRect)
	{
		// We store the center of the space >--|<             |>-----------|<
		if (!this._spaceCenter.ContainsKey((int) (this._currentY / this.LineHeight)))
		{
			this._spaceCenter.Add((int) (this._currentY / this.LineHeight), (areaRect.xMax - this._currentX) / 2);
		}
	}
	
	/// <summary>
	/// Without an alignment tag, a piece at the left edge of a line with a stored offset is shifted
	/// right by it, and a piece passing the right edge records one for its line; only drawing
	/// passes draw, so the measuring pass just fills the table. With an alignment tag, the piece is
	/// centred across the whole width.
	/// </summary>
	private void WriteTextCenter(Rect areaRect, string textPiece, GUIStyle fontStyle)
	{
		GUIContent curContent = new GUIContent(textPiece);

		Vector2 size = fontStyle.CalcSize(curContent);

		Rect boundaries = new Rect(this._currentX, this._currentY, size.x, size.y);
		
		if (!this._instantAlign)
		{
			// We need to center the text but we need to end box here <---|>
			if (boundaries.xMax > areaRect.xMax)
			{
				// We store the center of the space >--|<
				if (!this._spaceCenter.ContainsKey((int) (this._currentY / this.LineHeight)))
				{
					this._spaceCenter.Add((int) (this._currentY / this.LineHeight), (areaRect.xMax - this._currentX) / 2);
				}
				
				boundaries = new Rect(this._currentX, this._currentY, size.x, size.y);
			}
			
			// We retrieve the space center and calculate new position <------>
			if (this._currentX == areaRect.xMin && this._spaceCenter.ContainsKey((int) (this._currentY / this.LineHeight)))
			{
				//Add the centered spacing
				this._currentX += this._spaceCenter[(int) (this._currentY / this.LineHeight)];
				boundaries = new Rect(this._currentX, this._currentY, size.x, size.y);
			}
			
			if (this._firstPassDone)
			{
				this.DrawLabel(boundaries, new GUIContent(textPiece), fontStyle);
			}
		}
		// Align to the middle
		else
		{
			// The caller passes a fresh style for each piece, so this anchor does not leak into
			// other text.
			fontStyle.alignment = TextAnchor.MiddleCenter;
			boundaries.xMin = areaRect.xMin;
			boundaries.xMax = areaRect.xMax;
			this.DrawLabel(boundaries, new GUIContent(textPiece), fontStyle);
		}
	}


	/// <summary>
	/// Draws only when an alignment tag has set _instantAlign, anchoring the piece top right within
	/// the area less _alignmentSpace. The reveal count is not touched, so right-aligned pieces
	/// appear at once.
	/// </summary>
	private void WriteTextRight(Rect areaRect, string textPiece, GUIStyle fontStyle)
	{
		GUIContent curContent = new GUIContent(textPiece);
		
		Vector2 size = fontStyle.CalcSize(curContent);

		Rect boundaries = new Rect(this._currentX, this._currentY, size.x, size.y);
		
		if (this._instantAlign)
		{
			fontStyle.alignment = TextAnchor.UpperRight;
			boundaries.xMin = areaRect.xMin;
			boundaries.xMax = areaRect.xMax - this._alignmentSpace;
			this.DrawLabel(boundaries, new GUIContent(textPiece), fontStyle);
		}
	}


	/// <summary>
	/// Writes the text piece at the current position
	/// </summary>
	private void WriteText(Rect areaRect, string textPiece, GUIStyle fontStyle)
	{
		GUIContent curContent = new GUIContent(textPiece);

		Vector2 size = fontStyle.CalcSize(curContent);

		Rect boundaries = new Rect(this._currentX, this._currentY, size.x, size.y);
		
		int temp = this._currentScrollingCharacters;
		this._currentScrollingCharacters += textPiece.Length;
		// Check for Scrolling if enabled
		
		if (this._currentScrollingCharacters > (int) this._scrollLength)
		{
			// Only characters before the reveal count are drawn: with 10 counted, piece "world "
			// and count 13, "wor" is drawn. An empty or all-space prefix draws a single space. The
			// typing sound starts unless already playing.
			int length = (int) this._scrollLength - temp;
			string textToWrite = string.Empty;
			
			if (length > 0)
			{
				textToWrite = textPiece.Substring(0, length);
			}

			// spaceDetected becomes true at any character other than a space.
			bool spaceDetected = false;
			for (int i = 0; i < textToWrite.Length; i++)
			{
				if (textToWrite[i] != ' ')
				{
					spaceDetected = true;
				}
			}

			if(spaceDetected)
			{
				this.DrawLabel(boundaries, new GUIContent(textToWrite), fontStyle);
			}
			else
			{
				this.DrawLabel(boundaries, new GUIContent(" "), fontStyle);
			}
			if(!GameFlow.HUDWindow.IsSoundPlaying("OnDialogType"))
			{
				GameFlow.HUDWindow.PlayUISound("OnDialogType");
			}
			return;
		}
		
		this.DrawLabel(boundaries, new GUIContent(textPiece), fontStyle);
	}

	/// <summary>
	/// With an icon on the line the pen jumps below the tallest icon and the icon state clears;
	/// otherwise it moves down by the current line height, which is reset to LineHeight.
	/// </summary>
	private void ChangeLine()
	{
		if (this._tempIconCurrentY != -1)
		{
			this._tempIconCurrentY = -1;
			this._currentY = this._nextLineY;
		}
		else
		{
			this._currentY += this._currentLineHeight;
			this._currentLineHeight = this.LineHeight;
		}
	}

	/// <summary>
	/// All drawing passes through here, so a measuring pass computes positions without output.
	/// </summary>
	private void DrawLabel(Rect position, GUIContent content, GUIStyle style)
	{
		if (this._firstPassDone)
		{
			GUI.Label(position, content, style);
		}
	}

	/// <summary>
	/// The tag runs from '&lt;' to the first '&gt;', so its content cannot contain '&gt;'. Only a
	/// first word of "*FText" has a handler; other "&lt;*" tags are skipped silently. Without a
	/// '&gt;' the index is left unchanged.
	/// </summary>
	private void FormatText(ref string text, ref int startIndex, Color textColor, Font currentFont, Rect areaRect)
	{
		int tagStartIndex = startIndex;
		int tagEndIndex = text.IndexOf('>', tagStartIndex);
		
		if (tagStartIndex != -1 && tagEndIndex != -1)
		{
			string nextCommand = text.Substring(tagStartIndex, tagEndIndex + 1 - tagStartIndex);
			nextCommand = nextCommand.TrimStart(new char[]{'<'}).TrimEnd(new char[]{'>'});
			
			string[] properties = nextCommand.Split(' ');
			if (properties.Length > 0)
			{
				switch (properties[0])
				{
					case "*FText":
						this.FText(nextCommand, properties, textColor, currentFont, areaRect);
						break;
				}
			}
			
			startIndex = tagEndIndex + 1; 
		}
	}
	
	/// <summary>
	/// Draws a block described by key=value words; float.MinValue marks a size or offset not given.
	/// Offsets move the pen first, fixedX "MAX" means the width left to the right edge, and the
	/// size comes from fixed values or measuring, wrapped when only the width is fixed. A block
	/// passing the right edge wraps to a new line.
	/// </summary>
	private void FText(string nextCommand, string[] properties, Color textColor, Font currentFont, Rect areaRect)
	{
		Vector2 calculatedSize = Vector2.zero;
		
		float fixedX = float.MinValue;
		float fixedY = float.MinValue;
		
		float extraXOffset = float.MinValue;
		float extraYOffset = float.MinValue;
		
		int doNotMoveXY = 0;
		int isBackground = 0;
		
		TextAnchor alignment = TextAnchor.MiddleLeft;
		
		foreach (string parameter in properties)
		{
			// Words without exactly one '=' are ignored here; text and icon values come from the
			// whole command in GetFormatContent.
			string[] prop = parameter.Split('=');
			
			if (prop.Length == 2)
			{
				switch (prop[0])
				{
					case "algmt":
						alignment = this.GetTextAnchor(prop[1]);
						break;

					case "fixedX":
						fixedX = GetFloat(prop[1]);
						break;
						
					case "fixedY":
						fixedY = GetFloat(prop[1]);
						break;
						
					case "xOffset":
						extraXOffset = GetFloat(prop[1]);
						break;
						
					case "yOffset":
						extraYOffset = GetFloat(prop[1]);
						break;
						
					case "doNotMoveXY":
						doNotMoveXY = GetInt(prop[1]);
						break;
					
					case "backgroundTexture":
						isBackground = GetInt(prop[1]);
						break;
				}
			}
		}
		
		GUIContent contentToDisplay = GetFormatContent(nextCommand);
		GUIStyle labelStyle = new GUIStyle();
		labelStyle.font = currentFont;
		labelStyle.normal.textColor = textColor;
		labelStyle.alignment = alignment;
		labelStyle.wordWrap = true;
		
		// A non-zero backgroundTexture draws the icon as the style background of an empty block.
		if (isBackground != 0)
		{
			labelStyle.normal.background = (Texture2D) contentToDisplay.image;
			contentToDisplay = GUIContent.none;
		}
		
		if (extraXOffset != float.MinValue)
		{
			this._currentX += extraXOffset;
		}
		
		if (extraYOffset != float.MinValue)
		{
			this._currentY += extraYOffset;
		}
	
		if (fixedX == float.MaxValue)
		{
			// With the pen at 150 and xMax 400 the block is 250 wide.
			fixedX = areaRect.xMax - this._currentX;
		}
		
		if (fixedX != float.MinValue && fixedY != float.MinValue)
		{
			calculatedSize.x = fixedX;
			calculatedSize.y = fixedY;
		}
		else if (fixedX != float.MinValue)
		{
			calculatedSize.x = fixedX;
			calculatedSize.y = labelStyle.CalcHeight(contentToDisplay, calculatedSize.x);
		}
		else
		{
			calculatedSize = labelStyle.CalcSize(contentToDisplay);
			
			if (fixedY != float.MinValue)
			{
				calculatedSize.y = fixedY;
			}
		}
		
		Rect labelRect = new Rect(this._currentX, this._currentY, calculatedSize.x, calculatedSize.y);
		
		if (labelRect.xMax > areaRect.xMax)
		{
			this._currentX = areaRect.xMin;
			this.ChangeLine();
			labelRect.x = this._currentX;
			labelRect.y = this._currentY;
		}
		
		this.DrawLabel(labelRect, contentToDisplay, labelStyle);
		
		// A non-zero doNotMoveXY leaves the pen where the block started.
		if (doNotMoveXY == 0)
		{
			this._currentX += labelRect.width;
		}
		
		// The taller height is used by the next ChangeLine on a line without icons.
		if (labelRect.height > this._currentLineHeight)
		{
			this._currentLineHeight = labelRect.height;
		}
	}
	
	/// <summary>
	/// "text=" wins over "icon=" and takes everything after it, spaces included: "*FText
	/// algmt=MiddleLeft text=Hi there" shows "Hi there". A numeric icon value below the
	/// IconTextures count selects that texture zero-based; other values go to GetIconFromPath. With
	/// neither key the content is empty.
	/// </summary>
	private GUIContent GetFormatContent(string text)
	{
		string TEXT = "text=";
		string ICON = "icon=";

		int textIndex = text.IndexOf(TEXT);
		int iconIndex = text.IndexOf(ICON);
		
		
		
		if (textIndex != -1)
		{
			return new GUIContent(text.Substring(textIndex + TEXT.Length));
		}
		else if (iconIndex != -1)
		{
			string val = text.Substring(iconIndex + ICON.Length).Replace("icon=", string.Empty);
			
			int intIconIndex = -1;

			if(int.TryParse(val, out intIconIndex) && intIconIndex < IconTextures.Count)
			{
				return new GUIContent(IconTextures[intIconIndex]);
			}
			else
			{
				return new GUIContent(GetIconFromPath(val));
			}
		}
		else
		{
			return new GUIContent();
		}
	}

	/// <summary>
	/// Resolves "TypeName.Id": the string must split into exactly two parts, so the type name has
	/// no dots. The type's GetInstance is invoked as static, its TextureDict getter read as
	/// Dictionary&lt;int, Texture2D&gt;, and Id looked up. Any failed step gives null, leaving the
	/// block without an image.
	/// </summary>
	private Texture2D GetIconFromPath(string iconPath)
	{
		string[] composedPath = iconPath.Split('.');
		if(composedPath.Length == 2)
		{
			Type texManagerType = Type.GetType(composedPath[0]);

			if(texManagerType != null)
			{
				MethodInfo prop = texManagerType.GetMethod("GetInstance");
				if(prop != null)
				{
					object texManager = prop.Invoke(null, null);
					if(texManager != null)
					{
						MethodInfo dictProp = texManagerType.GetMethod("get_TextureDict");
						if(dictProp != null)
						{
							Dictionary<int, UnityEngine.Texture2D> texDict = (Dictionary<int, UnityEngine.Texture2D>)(dictProp.Invoke(texManager, null));
							int texId = -1;
							if(texDict != null && int.TryParse(composedPath[1], out texId) && texDict.ContainsKey(texId))
							{
								return texDict[texId];
							}
						}
					}
				}
			}		
		}

		return null;
	}

	/// <summary>
	/// Parses with the current culture; "MAX" gives float.MaxValue, anything else unparsable
	/// float.MinValue, which FText treats as not given.
	/// </summary>
	private static float GetFloat(string parameters)
	{
		float value = float.MinValue;
		
		if (float.TryParse(parameters, out value))
		{
			return value;
		}
		
		if (parameters == "MAX")
		{
			return float.MaxValue;
		}
		
		return float.MinValue;
	}
	
	/// <summary>
	/// Same rules as GetFloat, for integers.
	/// </summary>
	private static int GetInt(string parameters)
	{
		int value = int.MinValue;
		
		if (int.TryParse(parameters, out value))
		{
			return value;
		}
		
		if (parameters == "MAX")
		{
			return int.MaxValue;
		}
		
		return int.MinValue;
	}
	
	private static Vector2 GetSize(string parameters)
	{
		Vector2 size = Vector2.zero;
		string[] sizes = parameters.ToUpper().Split('X');
		
		if (sizes.Length == 2)
		{
			int x = -1;
			int y = -1;
			
			if (int.TryParse(sizes[0], out x) && int.TryParse(sizes[1], out y))
			{
				size = new Vector2(x, y);
			}
		}
		
		return size;
	}

	/// <summary>
	/// The name must match a TextAnchor member exactly, case included, such as "MiddleCenter";
	/// anything else gives UpperLeft.
	/// </summary>
	public TextAnchor GetTextAnchor(string anchor)
	{
		if (Enum.IsDefined(typeof(TextAnchor), anchor))
		{
			return (TextAnchor) Enum.Parse(typeof(TextAnchor), anchor);
		}
		
		return TextAnchor.UpperLeft;
	}

	/// <summary>
	/// Prepares text for page splitting: whitespace collapsed, the real player name in place of its
	/// tag, spaces beside tags dropped, punctuation after a closing colour tag moved inside it.
	/// </summary>
	private string PreProcessText(string text)
	{
		text = text.Replace(Environment.NewLine, " ");

		Regex regex = new Regex(@"\s+");

		text = regex.Replace(text, " ");

		text = text.Replace("<PlayerName>", GameGlobals.CharacterInfos.PlayerInfos.Character.Name);
		// "a <b>" becomes "a<b>".
		text = text.Replace(" <", "<");
		text = text.Replace("> ", ">");
		// The three-dot rule must run first: otherwise "</color>..." would become ".</color>..".
		text = text.Replace("</color>...", "...</color>");
		text = text.Replace("</color>.", ".</color>");
		text = text.Replace("</color>,", ",</color>");

		return text;
	}

	/// <summary>
	/// A new style on each call, so callers may change its font, colour, alignment or offset
	/// freely; wrapping is off, so CalcSize gives single-line widths.
	/// </summary>
	private GUIStyle GetFontStyle()
	{
		return new GUIStyle ()
		{
			imagePosition = ImagePosition.TextOnly,
			wordWrap = false,
			stretchWidth = false,
			fixedHeight = this._iconSizeY,
			font = NormalFont,
			normal = { textColor = this.Style.normal.textColor }
		};
	}

	private float GetTextWidth(GUIStyle fontStyle, string content)
	{
		GUIContent curContent = new GUIContent(content);
		Vector2 size = fontStyle.CalcSize(curContent);
		return size.x;		
	}
}

/*
 * Shows rows of strings as a grid of UIButton cells under a row of column title buttons. Each cell
 * string carries a three-character color prefix such as "<2>", added by AddLine; GetCellString and
 * SetCell strip it, and SetCell also reads its digit. Rows live in Contents, and the next Update
 * after UpdateGrid rebuilds the display, reusing buttons kept in _contents, creating missing ones
 * and destroying spare rows. Title buttons send Sorted with their column and cells send SelectLine
 * with their row; a selection change goes upward as SelectionChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

[AddComponentMenu("UI/Components/Table/Table")]
public class UIDataGridView : UIContainer {
	public string[] ColumnTitle;	
	public bool[] IsColumnIcon;	
	public Texture2D[] Icons;
	public Color[] AlternativeTextColor;
	public GameObject TitlePrefab;	
	public GameObject CellPrefab;
	public float CellHeight;
	public float[] CellWidth;
	public Texture2D BackgroundLine;
	public Texture2D BackgroundSelectedLine;
	/// <summary>
	/// Column whose cell text goes with SelectionChanged; -1 sends no SelectionChanged at all.
	/// </summary>
	public int ColumnIndexSendMsgUp = -1;
	private List<string[]> Contents = new List<string[]>();
	private int _lineIndex = -1;
	
	private bool _updateGrid = false;
	private List<UIButton[]> _contents = new List<UIButton[]>();
	
	private UIScrollBarsViewedContainer _scrollView;
	
	public void ClearContent() 
	{
		Contents.Clear();
	}
	
	/// <summary>
	/// Cells must be non-empty. A cell that already starts with "&lt;" has its first three
	/// characters replaced, so "&lt;0&gt;Bob" with ColorIndex 2 becomes "&lt;2&gt;Bob"; any other
	/// cell gets the prefix in front. The caller's array is changed in place and kept by reference.
	/// </summary>
	public void AddLine(string[] line, int ColorIndex) 
	{
		for (int i = 0; i < line.Length; i++) {
			if(line[i].Substring(0,1) == "<")
			{
				line[i] = "<"+ ColorIndex + ">" + line[i].Substring(3);
			}else
			{
				line[i] = "<"+ ColorIndex + ">" + line[i];
			}
		}
		Contents.Add(line);
	}
	
	/// <summary>
	/// Gives "&lt;0&gt;" to cells without a prefix and leaves prefixed cells as they are.
	/// </summary>
	public void AddLine(string[] line) 
	{
		for (int i = 0; i < line.Length; i++) {
			if(line[i].Substring(0,1) != "<")
			{
				line[i] = "<0>" + line[i];
			}
		}
		Contents.Add(line);
	}
	
	public string GetCellString(int lineIndex, int cellIndex)
	{
		return Contents[lineIndex][cellIndex].Substring(3);
	}
	
	public int SelectedIndex()
	{
		return _lineIndex;
	}
	
	public override void Start ()
	{
		base.Start();
		_scrollView = transform.parent.gameObject.GetComponent<UIScrollBarsViewedContainer>();
		
		// Localisation
		RequestLocalizationTexts();
	}
	
	/// <summary>
	/// Lays titles left to right using each column's CellWidth. Inside a scroll view the titles are
	/// parented to the scroll view's parent, with this grid's, the scroll view's and that parent's
	/// x added so they sit over the columns. MessageToContainer is set instead of MessageToParent,
	/// and that parent is then told to UpdateChilds.
	/// </summary>
	private void CreateColumnTitle()
	{		
		int i = 0;
		float startX = 0;
		foreach (string title in ColumnTitle) 
		{
			GameObject titleButtonPrefab = (GameObject)Instantiate(TitlePrefab);
			UIButton titleButton = titleButtonPrefab.GetComponent<UIButton>();
			titleButton.RenderWindow.WindowParams.width = CellWidth[i];
			titleButton.RenderWindow.WindowParams.x  = startX;
			titleButton.Content.text = title;
			titleButton.MessageDataOnClick = i.ToString();
			titleButton.MessageOnClick = "Sorted";
			titleButton.name = "Column" + i.ToString();
			if( _scrollView != null )
			{
				titleButton.RenderWindow.WindowParams.x += RenderWindow.WindowParams.x;
				titleButton.RenderWindow.WindowParams.x += _scrollView.RenderWindow.WindowParams.x;
				titleButton.RenderWindow.WindowParams.x += _scrollView.transform.parent.GetComponent<UIBaseComponent>().RenderWindow.WindowParams.x;
				
				titleButton.transform.parent = _scrollView.transform.parent;
				titleButton.MessageToParent = false;
				titleButton.MessageToContainer = true;
				
			}else{
				titleButton.transform.parent = transform;
				_uiChilds.Add(titleButton);
			}
			
			startX += CellWidth[i];
			i++;
		}
		if(_scrollView != null)
		{
			_scrollView.transform.parent.SendMessage("UpdateChilds");
			
		}
	}
	
	public override void Update()
	{
		base.Update();
		
		if(_updateGrid)
		{
			int lineIndex = 0;
			float startX = 5;
			float initialY =TitlePrefab.GetComponent<UIButton>().RenderWindow.WindowParams.height + 0.4f;
			float startY = initialY + 3;
			
			SelectLine("-1");
			
			// Contents has less lines, need to clean
			if(Contents.Count < _contents.Count)
			{
				// Spare rows are destroyed from the last one back, so RemoveAt never shifts a row
				// still to be visited.
				for (int i = _contents.Count - 1; i >= Contents.Count; i--) 
				{
					for (int j = _contents[i].Length - 1; j >= 0; j--) 
					{
						UIButton cell = _contents[i][j];
						_contents[i][j] = null;
						
						_uiChilds.Remove(cell);
						DestroyImmediate(cell.gameObject);
					}
					_contents.RemoveAt(i);
				}
			}
			
			// With a scroll view, the viewed area is rows times the cell height plus 20, and the
			// grid's own height is one row more; e.g. 10 rows of cells 20 tall give 224 and 244.4.
			float height = CellPrefab.GetComponent<UIButton>().RenderWindow.WindowParams.height + 0.4f;
			if( _scrollView != null)
			{
				_scrollView.SetViewWindow(Contents.Count * height + 20,0);
				RenderWindow.WindowParams.height = (Contents.Count + 1)*height + 20;
			}
			
			foreach (string[] line in Contents) 
			{
				if(_contents.Count > lineIndex)
				{
					int index = 0;
					foreach (string cellTxt in line) 
					{
						UIButton cell = ((GameObject)_contents[lineIndex][index].gameObject).GetComponent<UIButton>();
						SetCell(lineIndex, startX, startY, index, cellTxt,cell);
						startX += CellWidth[index];
						index++;
					}
				}else
				{
					// New rows are sized to ColumnTitle.Length, so a line must not have more cells
					// than there are columns.
					UIButton[] row = new UIButton[ColumnTitle.Length] ;
					_contents.Add(row);
					
					int index = 0;
					foreach (string cellTxt in line) 
					{
						GameObject cellPrefab = (GameObject)Instantiate(CellPrefab);
						
						UIButton cell = cellPrefab.GetComponent<UIButton>();
						SetCell(lineIndex, startX, startY, index, cellTxt,cell);
						
						_contents[lineIndex][index] = cell;
						
						cell.name = "Cell" + lineIndex.ToString() +"_"+index;
						cell.transform.parent = transform;
						_uiChilds.Add(cell);
						startX += CellWidth[index];
						index++;
					}
				}
				
				lineIndex++;
				startY += CellHeight;
				startX = 5;
			}
			
			_updateGrid = false;
			UpdateChilds ();
			
		}
	}
	
	/// <summary>
	/// In an IsColumnIcon column the text after the prefix is parsed as an index into Icons, and a
	/// non-number leaves the image as it was. Text cells clear any image and, when
	/// AlternativeTextColor is set, take the entry at the prefix digit, e.g. "&lt;2&gt;Bob" uses
	/// entry 2. Every background is reset to BackgroundLine, which drops the selected look.
	/// </summary>
	private void SetCell(int index, float posX,float posY, int cellIndex, string cellText, UIButton cellButton)
	{
		cellButton.RenderWindow.WindowParams.height = CellHeight;
		cellButton.RenderWindow.WindowParams.width = CellWidth[cellIndex];
		cellButton.RenderWindow.WindowParams.x = posX;
		cellButton.RenderWindow.WindowParams.y = posY;
		cellButton.Content.text = cellText.Substring(3);
		cellButton.MessageOnClick = "SelectLine";
		cellButton.MessageDataOnClick = index.ToString();
		if( IsColumnIcon.Length > cellIndex && IsColumnIcon[cellIndex])
		{
			cellButton.Style.imagePosition = ImagePosition.ImageOnly;
			int idx = -1;
			if(int.TryParse(cellText.Substring(3),out idx))
			{
				cellButton.Content.image = Icons[idx];
			}
		}else
		{
			cellButton.Style.imagePosition = ImagePosition.TextOnly;
			cellButton.Content.image = null;
			if(AlternativeTextColor.Length > 0)
			{
				cellButton.Style.normal.textColor = AlternativeTextColor[int.Parse(cellText.Substring(1,1), CultureInfo.InvariantCulture)];
			}
		}
		cellButton.Style.normal.background = BackgroundLine;
		
	}
	
	public void UpdateGrid()
	{
		_updateGrid = true;
	}
	
	/// <summary>
	/// Takes the row index as a string because cell clicks send it as message data; an index equal
	/// to the current one does nothing, so repeated clicks send no message.
	/// </summary>
	private void SelectLine(string indexString)
	{
		int index = int.Parse(indexString, CultureInfo.InvariantCulture);
		if(_lineIndex == index)
		{
			return;
		}
		
		// Clear previous selected line
		if(_lineIndex != -1){
			foreach (UIButton item in _contents[_lineIndex]) 
			{
				item.Style.normal.background = BackgroundLine;
			}
		}
		
		// Select new line
		_lineIndex = index;
		if(_lineIndex != -1){
			foreach (UIButton item in _contents[_lineIndex]) 
			{
				item.Style.normal.background = BackgroundSelectedLine;	
			}	
		}
		
		// Send Selection Changed to Parent
		if(ColumnIndexSendMsgUp != -1 )
		{
			if(_lineIndex == -1)
			{
				SendMessageUpwards("SelectionChanged",string.Empty,SendMessageOptions.DontRequireReceiver);
			}else{
				SendMessageUpwards("SelectionChanged",_contents[_lineIndex][ColumnIndexSendMsgUp].Content.text,SendMessageOptions.DontRequireReceiver);
			}
		}
		
	}
	
	private void Sorted(string indexColumn)
	{
		int indexCol = int.Parse(indexColumn, CultureInfo.InvariantCulture);
		// The comparison includes the prefix, so rows sort by color digit first, then by text.
		Contents.Sort(delegate(string[] a, string[] b) {return a[indexCol].CompareTo(b[indexCol]);} );
		UpdateGrid();
	}
		
	// Localisation
	private void RequestLocalizationTexts()
	{
		List<string> uiIDs = new List<string>();
		foreach (var contentText in ColumnTitle) {
			if(contentText.Contains("#UI_")){
				uiIDs.Add(contentText.Replace("#UI_",string.Empty));	
			}
		}
		
		string[] uiContents = new string[uiIDs.Count];
		if (GameGlobals.LocalizationHandler.GetUIText(uiIDs, out uiContents)) {
			int uiIndex = 0;
			for (int i = 0; i < ColumnTitle.Length; i++) {
				if (ColumnTitle[i].Contains("#UI_")) {
					ColumnTitle[i] = uiContents[uiIndex];
					uiIndex++;
				}
			}
			CreateColumnTitle();
		}
	}
}

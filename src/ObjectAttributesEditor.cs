/*
 * Immediate-mode Unity GUI panel that lets the user edit an object's component attributes as text
 * and then write them back. EditObjectAfterCountFrames caches the object and prefab info and wraps
 * each editable attribute in a string wrapper. It also queues every component type for UI name
 * translation and schedules the panel to appear through the countdown that Update runs. While the
 * panel is visible, Draw calls GameObjectEditor each frame to draw one block per component with
 * alternating row colours, plus OK and Cancel buttons. OK pushes every string back into its
 * attribute and notifies the object. OK, Cancel and Escape all hide the panel and send "OnClose".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectAttributesEditor : GUIBase
{
	private bool _debug = true;

	public Color MainBGColor;
	private Texture2D _mainBGTexture;
	private Texture2D _focusedBGTexture;
	public Color MainFGColor;

	/// <summary>
	/// _bEvenOrOddColor false selects the Odd* colour pairs, so the first component drawn each
	/// frame uses them; the 1 and 2 variants alternate between attribute rows.
	/// </summary>
	public Color OddComponentBGColor1;
	private Texture2D OddComponentBGTexture1;
	public Color OddComponentFGColor1;

	public Color OddComponentBGColor2;
	private Texture2D OddComponentBGTexture2;
	public Color OddComponentFGColor2;

	public Color EvenComponentBGColor1;
	private Texture2D EvenComponentBGTexture1;
	public Color EvenComponentFGColor1;

	public Color EvenComponentBGColor2;
	private Texture2D EvenComponentBGTexture2;
	public Color EvenComponentFGColor2;

	/// <summary>
	/// Reset to false at the start of each frame's component loop and flipped after every
	/// component.
	/// </summary>
	private bool _bEvenOrOddColor = false;

	private SelectedObject _editedObject;
	private PrefabInfo _editedPrefabInfo;

	/// <summary>
	/// Null until AttributesToEditableStrings runs; while null, GameObjectEditor draws no component
	/// blocks.
	/// </summary>
	private Dictionary<Type, Dictionary<string, IComponentAttribute>> _attributesToEdit=null;
	/// <summary>
	/// Every component type gets an entry, possibly empty, because only attributes whose IsEditable
	/// returns true are wrapped.
	/// </summary>
	private Dictionary<Type, Dictionary<string, EditableAsStringAttribute>> _editableStringAttributes;
	/// <summary>
	/// A null value means the name was requested but no text has arrived, so
	/// GetTranslationForComponentName falls back to the type name.
	/// </summary>
	private Dictionary<string, string> _componentNameTranslationDict=null;
	/// <summary>
	/// Keys of each inner dictionary are checked against attribute names and its values are sent as
	/// UI text keys.
	/// </summary>
	private Dictionary<Type, Dictionary<string, string>> _componentAttributeNameTranslationDict=null;
	/// <summary>
	/// Component types still waiting for translation, consumed from the front.
	/// </summary>
	private List<Type> _remainingComponentTypesToTranslate=null;
	private Type _currentComponentTranslation = null;

	private Vector2 _vscroll;

	/// <summary>
	/// Builds the 1x1 background textures from the colours already set on the component; the focus
	/// texture is created later, on first use in ComponentEditor.
	/// </summary>
	private void Start()
	{
		_mainBGTexture = TextureFromColor(MainBGColor);

		OddComponentBGTexture1 = TextureFromColor(OddComponentBGColor1);
		OddComponentBGTexture2 = TextureFromColor(OddComponentBGColor2);
		EvenComponentBGTexture1 = TextureFromColor(EvenComponentBGColor1);
		EvenComponentBGTexture2 = TextureFromColor(EvenComponentBGColor2);
	}

	/// <summary>
	/// With 0.666 and a 600-wide panel, names get (int)399.6 = 399 pixels and values (int)200.4 =
	/// 200.
	/// </summary>
	public float VariableNameSplitterRatio = 0.666f;

	/// <summary>
	/// r is 1 while the panel stays open, 0 for OK and -1 for Cancel or Escape; only OK writes
	/// edits back.
	/// </summary>
	public override void Draw()
	{
		int r = GameObjectEditor();
		
		if (r != 1)
		{
			if (r == 0)
			{
				EditableStringsToAttributes();
			}
			SetVisible(false); 
			// Clears any pending countdown so that Update cannot show the panel again after it
			// closes.
			_showLaterAfterNumberOfFrames = -1;
			SendMessageToAllTargets("OnClose");
		}
	}

	/// <summary>
	/// -1 means idle; a positive value counts down once per Update, and 0 shows the panel.
	/// </summary>
	private int _showLaterAfterNumberOfFrames= -1;
	public void ShowAfterCountFrames(int num) { _showLaterAfterNumberOfFrames = num; }
	/// <summary>
	/// Must run before the panel is shown, because GameObjectEditor reads _editedObject and
	/// _editedPrefabInfo every frame.
	/// </summary>
	public void EditObjectAfterCountFrames(SelectedObject selobj, PrefabInfo editedPrefab , int numframes)
	{
		_editedPrefabInfo = editedPrefab;
		_editedObject = selobj;
		
		AttributesToEditableStrings(_editedObject.Obj.Attributes);
		
		// With 3 the Updates go 3→2, 2→1, 1→0, and the fourth Update makes the panel visible.
		ShowAfterCountFrames(3); 
	}
	
	public void Update()
	{
		//wait frames
		if (_showLaterAfterNumberOfFrames == 0)
		{
			SetVisible(true);
			//Set it to invalid
			_showLaterAfterNumberOfFrames = -1;
		}
		else if (_showLaterAfterNumberOfFrames > 0)
		{
			_showLaterAfterNumberOfFrames--;
		}
	}

	//DATA interface
	public void RequestComponentNameTranslation(Type comptype)
	{
		if(_debug) GameFlow.Log("ObjectAttributeEditor RequestComponentNameTranslation " + comptype.ToString() );
		// Registering the key with a null value lets the header show the type name until a
		// translation arrives.
		string nameKey = DataComponentAccessor.GetComponentUINameKey(comptype);
		_componentNameTranslationDict[nameKey] = null;
		_componentAttributeNameTranslationDict[comptype] = DataComponentAccessor.GetAttributesUINameKeysDict(comptype);
		string translatedComponentName = string.Empty;
		// Attribute names are requested only when the component name translates;
		// _currentComponentTranslation equals comptype when called from
		// RequestNextComponentTranslation.
		if (GameGlobals.LocalizationHandler.GetUIText(nameKey, out translatedComponentName) )
		{
			_componentNameTranslationDict[nameKey] = translatedComponentName;
			RequestComponentAttributesTranslation(_currentComponentTranslation);
		}
	}

	public void RequestComponentAttributesTranslation(Type comptype)
	{
		if(_debug) GameFlow.Log("ObjectAttributeEditor RequestComponentAttributesTranslation " + comptype.ToString() );
		// Request map from UI key to empty text; Dictionary.Add throws if two attributes share a
		// UI key.
		Dictionary<string, string> keyValueTranslationsDict = new Dictionary<string, string>();
		foreach( KeyValuePair<string, string> attrNameDict in _componentAttributeNameTranslationDict[comptype])
		{
			keyValueTranslationsDict.Add(attrNameDict.Value, string.Empty);
		}

		if( GameGlobals.LocalizationHandler.GetUIText(ref keyValueTranslationsDict))
		{
			foreach ( KeyValuePair<string, string> kvp in keyValueTranslationsDict)
			{
				// The attribute name is recovered by stripping the "MQATTR_" prefix from the
				// returned key.
				string attrName = kvp.Key.Replace("MQATTR_", string.Empty);
				// Only attributes that are both listed for the current type and wrapped as
				// editable get a translated name; the rest keep showing their key.
				if( _componentAttributeNameTranslationDict != null
					&& _currentComponentTranslation != null
					&& _componentAttributeNameTranslationDict.ContainsKey(_currentComponentTranslation) 
					&& _componentAttributeNameTranslationDict[_currentComponentTranslation] != null
					&& _componentAttributeNameTranslationDict[_currentComponentTranslation].ContainsKey(attrName)
					&& _editableStringAttributes[_currentComponentTranslation].ContainsKey(attrName))
				{
					_editableStringAttributes[_currentComponentTranslation][attrName].TranslatedName = kvp.Value;
				}
			}
		}
	}

	//END DATA


	//DATA interface
	public void AttributesToEditableStrings(Dictionary<Type, Dictionary<string, IComponentAttribute>> attributesToEdit)
	{
		if(_debug) GameFlow.Log("ObjectAttributeEditor AttributesToEditableStrings ");
		//cache the values and types
		_attributesToEdit = attributesToEdit;
		
		// Each call replaces all wrappers and translation state, so any unsaved edits from a
		// previous object are dropped.
		_editableStringAttributes = new Dictionary<Type, Dictionary<string, EditableAsStringAttribute>>();
		//make all values strings for editing
		_componentNameTranslationDict = new Dictionary<string, string>();
		_componentAttributeNameTranslationDict = new Dictionary<Type, Dictionary<string, string>>();
		_remainingComponentTypesToTranslate = new List<Type>();
		_currentComponentTranslation = null;

		foreach(KeyValuePair<Type, Dictionary<string, IComponentAttribute> > kvp in _attributesToEdit )
		{
			_remainingComponentTypesToTranslate.Add(kvp.Key);
			_editableStringAttributes[kvp.Key] = new Dictionary<string, EditableAsStringAttribute>();

			foreach(KeyValuePair<string, IComponentAttribute> attr in kvp.Value)
			{
				if( attr.Value.IsEditable())
				{
					_editableStringAttributes[kvp.Key][attr.Key] = new EditableAsStringAttribute(attr.Value);
				}
			}
		}
		// Starts translation with the first component type; false only when the attribute
		// dictionary is empty.
		if( false == RequestNextComponentTranslation() && _debug)
		{
			GameFlow.Log("RequestNextComponentTranslation() == false");
		}
	}

	/// <summary>
	/// Takes the front type, requests its translation, then drops it from the queue; returns true
	/// if a request was made.
	/// </summary>
	public bool RequestNextComponentTranslation()
	{
		if( _remainingComponentTypesToTranslate.Count > 0)
		{
			_currentComponentTranslation = _remainingComponentTypesToTranslate[0];
			RequestComponentNameTranslation(_currentComponentTranslation);
			_remainingComponentTypesToTranslate.Remove(_currentComponentTranslation);
			return true;
		}
		else
		{
			_currentComponentTranslation = null;
			return false;
		}
	}
	//DATA interface END



	public static ObjectAttributesEditor GetComponent(GameObject obj)
	{
		if (obj != null)
			return obj.GetComponent<ObjectAttributesEditor>();
		GameFlow.LogError("ObjectAttributesEditor.GetComponent(): GameObject is null");
		return null;
	}

	/// <summary>
	/// args[1] must hold the attribute dictionary, and the panel shows at once with no frame delay;
	/// _editedObject and _editedPrefabInfo still come from an earlier EditObjectAfterCountFrames
	/// call.
	/// </summary>
	public void OnSetAttributesToEdit(object[] args)
	{
		AttributesToEditableStrings((Dictionary<Type, Dictionary<string, IComponentAttribute>>)args[1]);
		SetVisible(true);
	}

	public int GameObjectEditor()
	{
		int r = 1; //0 is accept change
		
		GUI.depth = GetDepth();
		
		GUIStyle wallpaperCSS = new GUIStyle();
		wallpaperCSS.normal.textColor = MainFGColor;
		wallpaperCSS.normal.background = _mainBGTexture;
		wallpaperCSS.alignment = TextAnchor.MiddleCenter;
		
		GUI.Box(Rectangle, string.Empty, wallpaperCSS);
		GUILayout.BeginArea(Rectangle);
		GUILayout.BeginVertical();
		
		GUILayout.Box("Object Attributes Editor", wallpaperCSS);

		// Except for MultipleBlocks prefabs the object id is appended, e.g. "Crate    ID= 12".
		string title = _editedObject.Name;
		if (_editedPrefabInfo.PrefabType != PrefabInfo.TypePrefab.MultipleBlocks)
			title += "    ID= " + _editedObject.Obj.ObjectId.ToString();
		GUILayout.Box(new GUIContent(title, _editedPrefabInfo.TextureLevelEditorBrush), wallpaperCSS);

		_vscroll = GUILayout.BeginScrollView(_vscroll, false, true);
		
		float nextCompPos = 90;
		if( _attributesToEdit != null)
		{
			_bEvenOrOddColor = false;
			foreach(KeyValuePair<Type, Dictionary<string, EditableAsStringAttribute>> kvp in _editableStringAttributes)
			{
				// Depth passed down is one below the panel's, and ComponentEditor lowers it by one
				// more.
				ComponentEditor(kvp.Key, kvp.Value, Rectangle, GetDepth() - 1);
				nextCompPos += 200;
				_bEvenOrOddColor = _bEvenOrOddColor ? false : true;
			}
		}

		GUILayout.EndScrollView();

		GUILayout.EndVertical();
		GUILayout.EndArea();
		
		// The 24-pixel button strip sits directly below Rectangle, outside the panel area.
		Rect buttonArea = new Rect(Rectangle);
		buttonArea.y = Rectangle.y + Rectangle.height;
		buttonArea.height = 24;
		
		GUI.Box(buttonArea, string.Empty, wallpaperCSS);
		GUILayout.BeginArea(buttonArea);
		GUILayout.BeginHorizontal();
		
		if (GUILayout.Button("OK"))
		{
			r = 0;
		}
		if (GUILayout.Button("Cancel"))
		{
			r = -1;
		}
		
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		// Checked after the buttons, so Escape overrides an OK click in the same frame.
		if (Input.GetKeyDown(KeyCode.Escape))
			r = -1;
		
		return r;
	}
	
	/// <summary>
	/// Maps a type's full name to a label; int and float both read "Number", and any other type
	/// gives "Invalid type".
	/// </summary>
	public static string TypeLabel(Type type)
	{
		switch (type.ToString())
		{
			case "System.Int32":
				return "Number";
			case "System.Single":
				return "Number";
			case "System.String":
				return "Words";
			case "System.Boolean":
				return "Boolean";
			case "UnityEngine.Vector2":
				return "Vector2";
			case "UnityEngine.Vector3":
				return "Vector3";
			default:
				return "Invalid type";
		}
	}

	private Texture2D TextureFromColor(Color col)
	{
		// A 1x1 texture gets stretched as a solid background; Apply uploads the pixel that
		// SetPixel changed.
		Texture2D texture = new Texture2D(1, 1);
		texture.SetPixel(0, 0, col);
		texture.Apply();
		return texture;
	}

	/// <summary>
	/// oddComp false picks the Odd* textures; oddVar false picks variant 1, true picks variant 2.
	/// </summary>
	private Texture2D LineBGTexture(bool oddComp, bool oddVar)
	{
		if( false == oddComp)
		{
			if( false == oddVar)
			{
				return OddComponentBGTexture1;
			}
			else
			{
				return OddComponentBGTexture2;
			}
		}
		else//eveOd compo
		{
			if (false == oddVar)
			{
				return EvenComponentBGTexture1;
			}
			else
			{
				return EvenComponentBGTexture2;
			}
		}
	}
	/// <summary>
	/// Uses the same selection as LineBGTexture, so text and background colours stay paired.
	/// </summary>
	private Color LineFgColor(bool oddComp, bool oddVar)
	{
		if (false == oddComp)
		{
			if (false == oddVar)
			{
				return OddComponentFGColor1;
			}
			else
			{
				return OddComponentFGColor2;
			}
		}
		else//eveOd compo
		{
			if (false == oddVar)
			{
				return EvenComponentFGColor1;
			}
			else
			{
				return EvenComponentFGColor2;
			}
		}
	}

	public int VarNameWidth()
	{
		return (int)(VariableNameSplitterRatio * Rectangle.width);
	}

	public int VarValueWidth()
	{
		return (int)((1.0f - VariableNameSplitterRatio) * Rectangle.width);
	}

	/// <summary>
	/// Draws a header row and then one name/value row per wrapped attribute; it always returns
	/// true.
	/// </summary>
	public bool ComponentEditor(Type comptype, Dictionary<string, EditableAsStringAttribute> attrsDict, Rect Area, int GUIDepth)
	{
		string ComponentName = GetTranslationForComponentName(comptype);

		GUI.depth = GUIDepth - 1;

		// Starting at 1 gives the first attribute row variant 2, the second variant 1, and so on;
		// the header uses variant 1.
		int row = 1;

		GUIStyle varName = new GUIStyle();
		varName.normal.textColor = LineFgColor(_bEvenOrOddColor, false);
		varName.normal.background = LineBGTexture(_bEvenOrOddColor, false);
		if (_focusedBGTexture == null)
			_focusedBGTexture = TextureFromColor(Color.blue);
		varName.focused.background = _focusedBGTexture;
		varName.focused.textColor = Color.white;
		varName.fixedHeight = 24.0f;
		// A fixedWidth of 0 lets the header size itself; attribute rows set an explicit width
		// below.
		varName.fixedWidth = 0.0f;
		RectOffset rectOffset = new RectOffset();
		int rectOffsetNumber = 4;
		rectOffset.left = rectOffsetNumber;
		rectOffset.right = rectOffsetNumber;
		rectOffset.top = rectOffsetNumber;
		rectOffset.bottom = rectOffsetNumber;
		varName.border = rectOffset;

		GUILayout.BeginVertical();
		//component name
		GUILayout.Box("         " + ComponentName, varName);

		// Attribute rows are 16 pixels high, shorter than the 24-pixel header.
		varName.fixedHeight = 16.0f;
		foreach (KeyValuePair<string, EditableAsStringAttribute> attrpair in attrsDict)
		{
			GUILayout.BeginHorizontal();

			if (row % 2 == 0)
			{
				varName.normal.textColor = LineFgColor(_bEvenOrOddColor, false);
				varName.normal.background = LineBGTexture(_bEvenOrOddColor, false);
			}
			else
			{
				varName.normal.textColor = LineFgColor(_bEvenOrOddColor, true);
				varName.normal.background = LineBGTexture(_bEvenOrOddColor, true);
			}
			++row;

			//Variable name
			varName.fixedWidth = VarNameWidth();
			string variableNameLabel = attrpair.Value.TranslatedName;
			if (variableNameLabel == null)
				variableNameLabel = attrpair.Key;
			GUILayout.Box(variableNameLabel, varName);
			//Variable value
			varName.fixedWidth = VarValueWidth();
				// Input is capped at 128 characters and goes only into the wrapper's intermediate
				// string; the attribute is not changed until OK.
				attrpair.Value.UpdateStringIntermediate(GUILayout.TextField(attrpair.Value.StringValue, 128, varName));
			
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();

		return true;
	}

	public void EditableStringsToAttributes()
	{
		if(_debug) GameFlow.Log("EditableStringsToAttributes() == false");
		// Every wrapper writes its string into its attribute before the object is notified once at
		// the end.
		foreach(KeyValuePair<Type, Dictionary<string, EditableAsStringAttribute>> kvp in _editableStringAttributes )
		{
			foreach(KeyValuePair<string, EditableAsStringAttribute> attr in kvp.Value)
			{
				_editableStringAttributes[kvp.Key][attr.Key].ApplyStringToAttribute();
			}
		}
		_editedObject.OnUpdateAttributes();
	}

	/// <summary>
	/// Falls back to the type's full name when no dictionary exists, the key is missing, or its
	/// translation is still null.
	/// </summary>
	public string GetTranslationForComponentName(Type comptype)
	{
		if( _componentNameTranslationDict != null)
		{
			string nameKey = DataComponentAccessor.GetComponentUINameKey(comptype);
			if( _componentNameTranslationDict.ContainsKey(nameKey))
			{
				string translatedname = _componentNameTranslationDict[nameKey];
				if (null != translatedname)
				{
					return translatedname;
				}
			}
		}
		return comptype.ToString();
	}


}

/*
 * Turns inspector descriptions into display markup for names and descriptions. PreProcessText
 * chooses and expands a localized template for the inspected item, scene object or NPC. It then
 * puts the name in front of the text with |NAME| so both are processed together, and collects
 * every distinct <...> command. Each TOKEN command is filled from player, portal, item, NPC or
 * stat data, or its section, line or block is removed when there is nothing to show. Registered
 * text styles are then expanded and the name is split off again. Templates and fixed UI strings
 * come from the localization handler through GetTemplates, which runs at Awake or once
 * localization reports ready; until then no template can be expanded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using A2m.Server;

/// <summary>
/// A MonoBehaviour, so Unity calls Awake and OnApplicationQuit on it. Awake publishes the instance
/// as GameFlow.TextProcessor for other code to call.
/// </summary>
public class TextProcessor : MonoBehaviour
{ 

	/// <summary>
	/// Separates inspector sections. RemoveUnusedTags splits on it to drop empty sections, and
	/// RemoveCommandText and RemoveLineWithSpecialCommand treat it as a line boundary.
	/// </summary>
	public const string LINE_SEPERATOR = "<line>";
    /// <summary>
    /// NPC icons, indexed by the integer value of NPCController.NPCStatus in
    /// AdjustNpcInspectToNPCStatus, so the array order has to follow that enum.
    /// </summary>
    public Texture2D[] NPCIcon;
    /// <summary>
    /// This and the following static UI strings start out as localization keys. GetTemplates passes
    /// each one as both the key and the out parameter, so afterwards the field holds the localized
    /// text. The three duration strings are then used as string.Format patterns with a single {0}
    /// argument.
    /// </summary>
    public static string UI_ING_DESC = "INSP_ING_DESC";
    public static string UI_BINDING = "UI_BINDING";
	public static string UI_NAME_FOR_SECOND = "UI_SECOND";
	public static string UI_NAME_FOR_MINUTE = "UI_MINUTE";
	public static string UI_NAME_FOR_HOUR = "UI_HOUR";
    /// <summary>
    /// These instance strings follow the same rule: each is a key until GetTemplates overwrites it
    /// with localized text. The localized chest-time text is expected to hold a &lt;time&gt;
    /// placeholder, which ApplyTemplate fills.
    /// </summary>
    private string UI_MAXIMUM_LEVEL = "UI_MAXIMUM_LEVEL_OBTAINED";
    private string CHEST_TIME = "ChestTime";
    private string CHEST_COMBEBACK = "ChestComeBack";
    private string SENTENCE_AND = "SENTENCE_AND";
    private string SENTENCE_OR = "or";
    /// <summary>
    /// COUNT is not a font. It only sets the initial capacity of Fonts.
    /// </summary>
    public enum FontAvailableType { GROBOLD10, GROBOLD12, GROBOLD14, GROBOLD16, GROBOLD20, COUNT }
    /// <summary>
    /// In TextStyle, Left adds no tag, Center adds &lt;a:c&gt; and Right adds &lt;a:r&gt;, each
    /// closed with &lt;/a&gt;.
    /// </summary>
    [System.Serializable]
    public enum Aligment { Left, Center, Right }
    /// <summary>
    /// Chooses whether AddColorText wraps text in &lt;positive&gt; or &lt;negative&gt; tags.
    /// </summary>
    public enum ColorTypeEnum {Positive, Negative}
    /// <summary>
    /// Ordered from very short to very long. The cooldown, speed and range cases pick entries by
    /// index, so after localization refills the list, position 0 must still be the very-short text
    /// and position 4 the very-long one.
    /// </summary>
    private List<string> ABILITY_TIME = new List<string>() { "INSP_VShort", "INSP_Short", "INSP_Medium", "INSP_Long", "INSP_VLong" };
    /// <summary>
    /// Indexed by the &lt;TOKEN_ITEM_ABILITY_TYPE&gt; case: 0 for melee, 1 for ranged, 2 for
    /// special.
    /// </summary>
    private List<string> ABILITY_TYPE = new List<string>() { "INSP_Melee", "INSP_Range", "INSP_Special" };
    /// <summary>
    /// Line break inside a section. Many removal steps cut out a line from a token up to and
    /// including the next one of these.
    /// </summary>
    public static string NEW_LINE_SEPERATOR = "<br>";
    /// <summary>
    /// PreProcessText puts this between the inspected name and the description so both go through
    /// one pass, then splits on it again. RemoveCommandText stops at it so the split point survives
    /// line removals.
    /// </summary>
    private const string NAME_SEPERATOR = "|NAME|";

    /// <summary>
    /// Replaces the tribe icon of a portal in ApplyTemplate when the destination level name matches
    /// levelName, ignoring case.
    /// </summary>
    [System.Serializable]
    public class LevelIconException
    {
        public string levelName;
        public Texture2D iconImage;
        /// <summary>
        /// -1 applies the rule whatever event is active. Any other value applies it only while
        /// GameFlow.EventPrefabsXML.ActiveEventID equals it.
        /// </summary>
        public int eventID = -1;
    }

    /// <summary>
    /// Checked in array order. The first rule that matches both the level name and the event wins,
    /// and the search stops there.
    /// </summary>
    public LevelIconException[] LevelIconExceptionRules;
    /// <summary>
    /// The constructor argument sets only the capacity, so the list starts empty and fonts must be
    /// added in the inspector.
    /// </summary>
    public List<Font> Fonts = new List<Font>((int)FontAvailableType.COUNT);
    /// <summary>
    /// Template names without angle brackets. GetTemplates stores each localized template under its
    /// name wrapped as &lt;NAME&gt;.
    /// </summary>
    public List<string> Templates = new List<string>();
    /// <summary>
    /// Filled in the inspector. Awake moves the entries into the name-keyed dictionary and then
    /// clears this list.
    /// </summary>
    public List<TextStyle> TextStyles = new List<TextStyle>();
    
    /// <summary>
    /// A named style that HandleTextStyle expands into the renderer's color, font and alignment
    /// tags. A property emits a tag only when it differs from its default: black, font index 0 and
    /// left alignment add nothing, so pure black cannot be requested through a style.
    /// </summary>
    [System.Serializable]
    public class TextStyle
    {
        public string Name;
        public Color Color;
        public int FontIndex;
        public Aligment TextAligment;
        /// <summary>
        /// Hex color string, built on the first GetStartTokens call with a non-black Color and then
        /// reused. Changing Color afterwards does not change the emitted hex.
        /// </summary>
        private string _color = null;

        /// <summary>
        /// Builds the opening tags in the order color, font, alignment. Example: Color (1, 0.5, 0),
        /// FontIndex 2 and Center give r 255 as ff, g 127.5 truncated to 127 as 7f and b 0 as 00,
        /// so the result is &lt;color = ff7f00&gt;&lt;F2&gt;&lt;a:c&gt;.
        /// </summary>
        public string GetStartTokens()
        {
            string tokens = string.Empty;

            if (Color != Color.black)
            {                
                if (_color == null)
                {
                    _color = string.Empty;
                    // Each channel is scaled to 0-255, truncated and padded to two hex digits. A
                    // channel of 0.04 gives 10.2, truncated to 10, which becomes 0a rather than a,
                    // so the string is always six digits.
                    _color += System.Convert.ToString((int)(Color.r * 255), 16).PadLeft(2, '0');
                    _color += System.Convert.ToString((int)(Color.g * 255), 16).PadLeft(2, '0');
                    _color += System.Convert.ToString((int)(Color.b * 255), 16).PadLeft(2, '0');
                }
                tokens += "<color = " + _color + ">";
            }

            if (FontIndex != 0)
            {
                tokens += "<F" + FontIndex + ">";
            }

            if (TextAligment != Aligment.Left)
            {
                if (TextAligment == Aligment.Center)
                {
                    tokens += "<a:c>";
                }
                else
                {
                    tokens += "<a:r>";
                }
            }

            return tokens;
        }

        /// <summary>
        /// Closes whatever GetStartTokens opened, using the same default checks. A style with only
        /// a color gives &lt;/color&gt;, and a style with nothing set gives an empty string.
        /// </summary>
        public string GetEndTokens()
        {
            string tokens = string.Empty;

            if (FontIndex != 0)
            {
                tokens += "</F>";
            }

            if (Color != Color.black)
            {
                tokens += "</color>";
            }

            if (TextAligment != Aligment.Left)
            {
                tokens += "</a>";
            }

            return tokens;
        }

        /// <summary>
        /// Tokenize the text with the Start and End Tokens
        /// </summary>
        /// <param name="text">Text passed in</param>
        /// <returns>Return the tokenized text of the parameter</returns>
        public string Tokenize(string text)
        {
            // Builds both token strings on each call. A style left at all defaults returns the
            // text unchanged.
            return GetStartTokens() + text + GetEndTokens();
        }
    }

    /// <summary>
    /// Runs once when the object loads. It moves the object under the permanent UI folder,
    /// publishes it, loads localized strings now or after localization is ready, and moves the
    /// inspector-set styles into the lookup dictionary.
    /// </summary>
    public void Awake()
    {
        transform.parent = RoomManager.GetPermanentUIFolder().transform;
        GameFlow.TextProcessor = this;

        // When localization is not ready, GetTemplates is attached to the ready event and detaches
        // itself when it runs.
        if (!GameGlobals.LocalizationHandler.LocalizationReady)
        {
            GameGlobals.LocalizationHandler.OnLocalizationReady += GetTemplates;
        }
        else
        {
            GetTemplates();
        }

        // Register all the TextStyles in the dictionnary
        foreach (TextStyle t in TextStyles)
        {
            // Style names are matched as tags in the text. When two styles share a name, the first
            // one in the list is kept and the later ones are ignored.
            if (!_textStyle.ContainsKey(t.Name))
            {
                _textStyle.Add(t.Name, t);
            }
        }

        // After this point styles can only be reached through the dictionary, which GetTextStyle
        // and HandleTextStyle read.
        TextStyles.Clear();        
    }

    /// <summary>
    /// Replaces the key-valued UI strings with their localized text and registers every template
    /// whose localized text is not empty. PreProcessText can expand a template only after this has
    /// run.
    /// </summary>
    private void GetTemplates()
    {
        // Unsubscribing first stops the handler from running again on a later ready event. When
        // Awake calls this directly, the removal finds nothing and has no effect.
        GameGlobals.LocalizationHandler.OnLocalizationReady -= GetTemplates;

        GameGlobals.LocalizationHandler.GetUIText(UI_ING_DESC, out UI_ING_DESC);
        GameGlobals.LocalizationHandler.GetUIText(UI_BINDING, out UI_BINDING);
        GameGlobals.LocalizationHandler.GetUIText(UI_NAME_FOR_SECOND, out UI_NAME_FOR_SECOND);
        GameGlobals.LocalizationHandler.GetUIText(UI_NAME_FOR_MINUTE, out UI_NAME_FOR_MINUTE);
        GameGlobals.LocalizationHandler.GetUIText(UI_NAME_FOR_HOUR, out UI_NAME_FOR_HOUR);

        GameGlobals.LocalizationHandler.GetUIText(UI_MAXIMUM_LEVEL, out UI_MAXIMUM_LEVEL);
        GameGlobals.LocalizationHandler.GetUIText(CHEST_TIME, out CHEST_TIME);
        GameGlobals.LocalizationHandler.GetUIText(CHEST_COMBEBACK, out CHEST_COMBEBACK);
        GameGlobals.LocalizationHandler.GetUIText(SENTENCE_AND, out SENTENCE_AND);
        GameGlobals.LocalizationHandler.GetUIText(SENTENCE_OR, out SENTENCE_OR);
        string[] newAbility_time;
        // The list overload localizes all keys at once. The lists are refilled in place from the
        // returned arrays, so the ability cases keep reading them by position.
        GameGlobals.LocalizationHandler.GetUIText(ABILITY_TIME, out newAbility_time);
        ABILITY_TIME.Clear();
        ABILITY_TIME.AddRange(newAbility_time);

        string[] newAbility_type;
        GameGlobals.LocalizationHandler.GetUIText(ABILITY_TYPE, out newAbility_type);
        ABILITY_TYPE.Clear();
        ABILITY_TYPE.AddRange(newAbility_type);

        // Register all the templates in the dictionnary
        string[] names = new string[Templates.Count];
        string[] locaText = new string[Templates.Count];

        for(int i = 0; i < Templates.Count; ++i)
        {
            // Each template is keyed with brackets. For example, a Templates entry
            // TEMPLATE_GENERIC_NPC becomes the key <TEMPLATE_GENERIC_NPC>, the exact form
            // ApplyTemplate and GetTemplate produce. Dictionary.Add throws if the same name
            // appears twice in Templates with non-empty text.
            GameGlobals.LocalizationHandler.GetUIText(Templates[i], out names[i], out locaText[i]);
            if (!string.IsNullOrEmpty(locaText[i]))
            {
                _templates.Add("<" + Templates[i] + ">", locaText[i]);
            }
        }
    }

    /// <summary>
    /// Detaches the pending handler in case localization never reported ready before the
    /// application quits.
    /// </summary>
    void OnApplicationQuit()
    {
        GameGlobals.LocalizationHandler.OnLocalizationReady -= GetTemplates;
    }
    
    
    /// <summary>
	/// Method use to convert seconds in ingame name [h, min, sec]
    /// </summary>
    public string ConvertDurationToTextValue(float second)
    {
        // Shows only the largest unit, adding seconds when the time is under five minutes. 3725
        // gives hour 1, minute 2, second 5 and shows only the hour text. 185 gives minute 3 and
        // second 5: the minute text, a space, then the second text. 400 gives minute 6 and shows
        // minutes alone. 42 shows seconds alone.
        string text = string.Empty;

        // To convert in hour
        int hour = (int)second / 3600;

		// To convert in min with the rest of the hour
		int minute = (int)(second - (3600 * hour)) / 60;

        // To convert in seconde with the rest of second and minute
        second = second - (3600 * hour) - (60 * minute);

		// if the value is enough upper to hour, write in hours
        if (hour >= 1)
        {
			// The localized pattern receives the count as {0}. When the count is exactly 1, the
			// last character of the formatted text is cut off.
			text = string.Format(UI_NAME_FOR_HOUR, hour);
			
			// We remove the s
			if(hour == 1)
			{
				text = text.Substring(0, text.Length - 1);
			}
        }

		// if the value is enough upper to minutes, write in minutes
        else if (minute >= 1)
        {
			text = string.Format(UI_NAME_FOR_MINUTE, minute);

			// We remove the s
			if(minute == 1)
			{
				text = text.Substring(0, text.Length - 1);
			}
        }

		// if the value is small, write in second
        if (hour < 1 && minute < 5)
        {
            // To put a space between minutes and secondes
            if (minute >= 1)
            {
                text += " ";
            }

			// Only hour and minute were truncated, so second keeps its fraction. 61.5 gives minute
			// 1 and second 1.5; because 1.5 is not exactly 1, the formatted text keeps its last
			// character.
			text += string.Format(UI_NAME_FOR_SECOND, second);

		// We remove the s
		if(second == 1)
		{
			text = text.Substring(0, text.Length - 1);
		}
        }
        
        return text;
    }

    /// <summary>
    /// Rewrites the inspected object's name and description in place, in this order: apply and
    /// expand a template, fill &lt;description&gt;, prefix the name, collect distinct commands,
    /// resolve each token, expand styles, split the name off and clean leftover section tags. Along
    /// the way, cases may set InspectedIcon, register icons with the HUD inspector or, through
    /// ApplyTemplate, swap ItemDescription.
    /// </summary>
    public void PreProcessText(ref InspectorDefines.InspectedObjectInfos inspectedObject)
    {
        string text = inspectedObject.Description;

        // If the description is null, don't even process anything
        if (text == null)
        {
            // A null description leaves name and description untouched, and no template is
            // applied.
            return;
        }

        // ApplyTemplate returns a template key such as <TEMPLATE_ITEM_WEARABLE>, or the text
        // unchanged when no rule matched. It may also rewrite the object's name, icon, description
        // and item.
        text = ApplyTemplate(text, ref inspectedObject);
               
        // Kept so the ingredient check below can tell which template was applied. When no template
        // was present, this holds the whole text, which never equals the ingredient key.
        string templateKey = text;

        if (text.Contains("<TEMPLATE_"))
        {
            // Only the first <TEMPLATE_...> command is expanded. A key with no registered template
            // stays in the text.
            templateKey = GetTemplate(text);

            if (_templates.ContainsKey(templateKey))
            {
                text = text.Replace(templateKey, _templates[templateKey]);
            }
        }
        
        if (text.Contains("<description>"))
        {
            // Read after ApplyTemplate. For a description that carried its own template key, this
            // is the description with that key already removed.
            string description = inspectedObject.Description;

            if (templateKey == "<TEMPLATE_ITEM_INGREDIENTS>" && string.IsNullOrEmpty(description))
            {
                // An ingredient with no description shows the localized ingredient text instead of
                // losing its section.
                description = UI_ING_DESC;
            }

            if (!string.IsNullOrEmpty(description))
            {
                text = text.Replace("<description>", description);
            }
            else
            {
                // With no description at all, the whole <InspectSection> around the placeholder is
                // removed.
                RemoveTaggedCommandText(text.IndexOf("<description>"), ref text);
            }
        }

        // The name goes in front, followed by |NAME|, so tokens and styles inside the name are
        // resolved in the same pass. It is split off again at the end of this method.
        text = text.Insert(0, inspectedObject.InspectedName + NAME_SEPERATOR);

        /////// Start Making the Command ///////
        _specialCommands.Clear();
        // The scan goes left to right over each <...> span and keeps the distinct ones in order of
        // first appearance, including closing tags and style tags. Only those containing TOKEN_ or
        // PORTAL_LOCK are acted on below. For example, 'Hi <b>x</b><b>' yields <b> and </b>.
        bool isFinish = false;
        int currentIndex = 0;
        while (!isFinish)
        {
            int beginCommandIndex = -1;
            // An exception from the search logs the error, blanks both the name and the
            // description, and abandons the whole processing.
            try
            {
                beginCommandIndex = text.IndexOf("<", currentIndex);
            }
            catch (Exception e)
            {
                Debug.Log("Error in TextProcessor during the inspection of " + inspectedObject.InspectedName + ". " + e.Message);                
                inspectedObject.InspectedName = string.Empty;
                inspectedObject.Description = string.Empty;
                return;
            }

            if (beginCommandIndex == -1)
            {
                isFinish = true;
            }
            else
            {
                int endCommandIndex = text.IndexOf(">", beginCommandIndex);
                // A '<' with no later '>' ends the scan, so nothing after it is collected.
                if (endCommandIndex == -1)
                {
                    isFinish = true;
                }
                else
                {
                    // Includes the closing bracket in the command, and the next search starts just
                    // past it.
                    endCommandIndex += 1;
                    string command = text.Substring(beginCommandIndex, endCommandIndex - beginCommandIndex);
                    if (!_specialCommands.Contains(command))
                    {
                        _specialCommands.Add(command);
                    }
                    currentIndex = endCommandIndex;
                }
            }
        }
        /////// End Making the Commands ///////


        foreach (string specialCommand in _specialCommands)
        {
            // On va chercher un type ressemblant au token
            // format du token : *TOKEN_{assembly}_{Method}_TAG_... *TOKEN_Logic_InspectedGameObjectName
            // format du processor cible : '{assembly}'Processor -> LogicProcessor
            // format de la méthode : '{Method}' -> InspectedGameObjectName
            if(specialCommand.Contains("*TOKEN"))
            {
                // Reflection tokens are resolved first, by the processor named in the token. They
                // also contain TOKEN_, so they then reach the switch below, where they fall to the
                // default case.
                text = ProcessTokens(inspectedObject, text, specialCommand);
            }
            
            // Each distinct command is handled once. Cases that use Replace change every copy of
            // their token, while cases that use IndexOf and Remove or Insert work only on the
            // first copy.
            if(specialCommand.Contains("TOKEN_") || specialCommand.Contains("PORTAL_LOCK")) 
            {     
                switch (specialCommand)
                {
                        #region Player's Token
                    case "<TOKEN_PLAYER_NAME>":
                        string name = GameGlobals.Connection.ClientState.Player.Character.Name;
                        text = text.Replace(specialCommand, name);
                        break;
                    // Gender 0 gives boy, 1 gives girl, and any other value replaces the token
                    // with nothing.
                    case "<TOKEN_PLAYER_GENDER>":
                        string gender = string.Empty;
                        if (GameGlobals.Connection.ClientState.Player.Character.Gender == 0)
                        {
                            gender = "boy";
                        }
                        else if (GameGlobals.Connection.ClientState.Player.Character.Gender == 1)
                        {
                            gender = "girl";
                        }
                        text = text.Replace(specialCommand, gender);
                        break;
                    case "<TOKEN_PLAYER_EQUIP_HEALTH_BONUS>":
                        string equipHealth = GameFlow.SlaveController.StatusEffectsManager.ComputeEquimentBoost(ItemEffectType.HitPointMax).ToString();
                        text = text.Replace(specialCommand, equipHealth);
                        break;
                    case "<TOKEN_PLAYER_BASE_HIT_POINTS>":
                        string baseHealth = GameGlobals.CharacterInfos.PlayerInfos.Character.MaxLife.ToString();
                        text = text.Replace(specialCommand, baseHealth);
                        break;
                    case "<TOKEN_PLAYER_BASE_DEFENCE_POINTS>":
                        CharacterData player1 = GameGlobals.CharacterInfos.PlayerInfos.Character;
                        string baseDefencePoints = player1.Resistances.StandardDamageResistPoints.ToString();
                        text = text.Replace(specialCommand, baseDefencePoints);
                        break;
                    case "<TOKEN_PLAYER_EQUIP_DEFENCE_POINTS>":
                        string equipDefencePoints = GameFlow.SlaveController.StatusEffectsManager.ComputeEquimentBoost(ItemEffectType.DefenseGeneral).ToString();
                        text = text.Replace(specialCommand, equipDefencePoints);
                        break;
                    case "<TOKEN_PLAYER_TOTAL_DEFENCE_POINTS>":
                        string totalDefencePoints = GameFlow.SlaveController.StatusEffectsManager.ComputeTotalEffectValue(ItemEffectType.DefenseGeneral).ToString();
                        text = text.Replace(specialCommand, totalDefencePoints);
                        break;
                    case "<TOKEN_PLAYER_BASE_RESISTANCES>":
                        int resistances = GameFlow.SlaveController.StatusEffectsManager.GetBaseEffectValue(ItemEffectType.DefenseGeneral);
                        text = text.Replace(specialCommand, resistances.ToString());
                        break;
                    case "<TOKEN_PLAYER_ABILITY_POWER>":
                        AvatarController slaveAvatar = GameFlow.Slave.GetComponent<AvatarController>();
                        string progressionPower = slaveAvatar.StatusEffectsManager.ComputeTotalEffectValue(inspectedObject.ItemDescription).ToString();
                        text = text.Replace(specialCommand, progressionPower);
                        break;               
                    case "<TOKEN_PLAYER_POWER_JEWEL_COUNT>":
                        CharacterData player2 = GameGlobals.CharacterInfos.PlayerInfos.Character;
                        string availableBadgePoints = player2.AvailableBadgePoints().ToString();
                        text = text.Replace(specialCommand, availableBadgePoints);
                        break;
                    case "<TOKEN_PLAYER_CURRENT_LEVEL>":
                        CharacterData player3 = GameGlobals.CharacterInfos.PlayerInfos.Character;
                        string level = player3.GlobalLevel.ToString();
                        text = text.Replace(specialCommand, level);
                        break;
                    case "<TOKEN_PLAYER_CURRENT_REPUTATION>":
                        CharacterData player4 = GameGlobals.CharacterInfos.PlayerInfos.Character;
                        // Current reputation is capped at the next threshold. With 1200 reputation
                        // and a threshold of 1000, 1000 is shown.
                        string reputation = GameFlow.GetFormattedCount(Math.Min(player4.getReputation(), player4.getReputationForNextLevel()));
                        text = text.Replace(specialCommand, reputation);
                        break;
                    case "<TOKEN_PLAYER_REPUTATION_TO_NEXT_LEVEL>":
                        CharacterData player5 = GameGlobals.CharacterInfos.PlayerInfos.Character;
                        // A negative remainder means the threshold has been passed, so the
                        // maximum-level text is shown. A remainder of exactly 0 still shows 0.
                        int repToNextLevel = player5.getReputationForNextLevel() - player5.getReputation();
                        text = text.Replace(specialCommand, repToNextLevel < 0 ? UI_MAXIMUM_LEVEL : GameFlow.GetFormattedCount(repToNextLevel));
                        break;
                    case "<TOKEN_PLAYER_REPUTATION_FOR_NEXT_LEVEL>":
                        CharacterData player6 = GameGlobals.CharacterInfos.PlayerInfos.Character;
                        // Here, reaching the threshold, not only passing it, already shows the
                        // maximum-level text instead of the threshold.
                        string repForNextLvl = player6.getReputation() >= player6.getReputationForNextLevel() ? UI_MAXIMUM_LEVEL : GameFlow.GetFormattedCount(player6.getReputationForNextLevel());
                        text = text.Replace(specialCommand, repForNextLvl);
                        break;
                        #endregion

                        #region Portal's Token
                    // The span from <TOKEN_PORTAL_TRAIL_LEVEL> to its closing tag becomes either
                    // its inner text followed by a level range, or nothing.
                    case "<TOKEN_PORTAL_TRAIL_LEVEL>":
                        PortalInfos portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
                        WorldGraphDefines.LevelInfo destLevel = GameFlow.WorldGraph.GetDestinationInfoLevel(portalInfos);
                        string firstTag = "<TOKEN_PORTAL_TRAIL_LEVEL>";
                        string secondTag = "</TOKEN_PORTAL_TRAIL_LEVEL>";
                        int firstIndex = text.IndexOf(firstTag);
                        int secondIndex = text.IndexOf(secondTag);
                        // Both tags must be present, with the closing tag after the opening one,
                        // or Substring throws.
                        string pieceOfText = text.Substring(firstIndex, secondIndex - firstIndex + secondTag.Length);
                        // Only trail destinations above difficulty 1 show a range. Difficulty 5
                        // gives 3-7 through GetLevelRangeText, colored positive when the player's
                        // level is at least 3.
                        if (destLevel.IsATrailLevel() && destLevel.Difficulty > 1)
                        {
                            string trailTextToDisplay = pieceOfText.Replace(firstTag, string.Empty);
                            trailTextToDisplay = trailTextToDisplay.Replace(secondTag, string.Empty);
                            trailTextToDisplay = GetLevelRangeText(trailTextToDisplay, destLevel.Difficulty, true);

                            text = text.Replace(pieceOfText, trailTextToDisplay);
                        }
                        else
                        {
                            // The block is removed together with the <br> right after it. If it is
                            // not immediately followed by <br>, this Replace matches nothing and
                            // the block stays.
                            text = text.Replace(pieceOfText + NEW_LINE_SEPERATOR, string.Empty);
                        }
                        break;
                    case "<TOKEN_PORTAL_DESTINATION_ICON>":
						string iconReferenceCommand = string.Empty;
					
                        portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						
						if(portalInfos != null)
						{
							WorldGraphDefines.LevelInfo destinationInfo = GameFlow.WorldGraph.GetDestinationInfoLevel(portalInfos);
							
							Texture2D testItemIcon = GameFlow.IconBankManager.GetItemIcon(destinationInfo.Name);
							
							// An icon is added only when the bank returns a real icon for the
							// destination name. A missing icon or the placeholder icon replaces
							// the token with nothing.
							if (testItemIcon != null && testItemIcon != GameFlow.IconBankManager.PlaceHolderIcon)
							{
								// AddIconToDescription returns the registered icon's position.
								// Icon tags use that value plus one, padded to two digits, so a
								// return of 4 becomes index 05.
								int iconReferenceIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.IconBankManager.GetItemIcon(destinationInfo.Name)) + 1;
								iconReferenceCommand = "<icon index = " + iconReferenceIndex.ToString().PadLeft(2, '0') + " size = " + "145X155" + " align = center>";
							}                            
						}
						
                        text = text.Replace(specialCommand, iconReferenceCommand);
						
                        break;
                    // Replaced by the destination level's description, or by nothing when the
                    // object has no portal info.
                    case "<TOKEN_PORTAL_DESTINATION_DESC>":
                        portalInfos = GetPortalInfos(inspectedObject.InspectedObject);

                        string destinationLevelDescription = string.Empty;

                        if (portalInfos != null)
                        {
                            WorldGraphDefines.LevelInfo destinationInfo = GameFlow.WorldGraph.GetDestinationInfoLevel(portalInfos);
                            
                            destinationLevelDescription = destinationInfo.LevelDescription;
                        }
                        
                        text = text.Replace(specialCommand, destinationLevelDescription);

                        break;
					case "<TOKEN_PORTAL_TRIBE_NAME>":
                        portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						
                        string destinationTribName = string.Empty;

                        if (portalInfos != null)
                        {
							// The tribe name shown is the portal's Destination string.
							destinationTribName = portalInfos.Destination;
                        }
						
						text = text.Replace(specialCommand, destinationTribName);
						
						break;
                    case "<TOKEN_PORTAL_IDOL_LEFT>":
                        portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						WorldGraphDefines.LevelInfo idolLevelInfo = GameFlow.WorldGraph.GetDestinationInfoLevel(portalInfos);
						
                        firstTag = "</TOKEN_PORTAL_IDOL_LEFT>";
                        firstIndex = text.IndexOf(specialCommand);
                        secondIndex = text.IndexOf(firstTag);
                        // The block runs from the opening token through </TOKEN_PORTAL_IDOL_LEFT>,
                        // both tags included.
                        pieceOfText = text.Substring(firstIndex, secondIndex - firstIndex + firstTag.Length);

                        string idolLeftTextToDisplay = string.Empty;
                        // Only mini-game map destinations keep the block: its inner text, then the
                        // idol count out of 10 (for example 3/10), then a line break. Any other
                        // level type removes the block.
                        if (idolLevelInfo.Type == A2m.Server.LevelType.MAP_MINIGAME)
                        {
                            idolLeftTextToDisplay = pieceOfText
                            .Replace(firstTag, string.Empty)
                            .Replace("<TOKEN_PORTAL_IDOL_LEFT>", string.Empty) +
							portalInfos.IdolCount + "/" + 10  + " <br>";
                        }

                        text = text.Replace(pieceOfText, idolLeftTextToDisplay);
						
                        break;
					// For a locked portal, the rest of the line is wrapped in <lock>...</lock>:
					// the token becomes <lock>, and </lock> is inserted just before the next <br>.
					case "<TOKEN_PORTAL_LOCK>":
						portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						if (portalInfos != null && portalInfos.IsLocked)
						{
							// Taken before the replacement. <lock> starts at the same index, so
							// the <br> search from here still finds the end of this line.
							int questNeededIndex = text.IndexOf(specialCommand);
						    text = text.Replace(specialCommand, "<lock>");
                            int endLine = text.IndexOf(NEW_LINE_SEPERATOR,questNeededIndex);
						    text = text.Insert(endLine, "</lock>");
						}	
						else
						{
							// For an unlocked portal, the whole span from the token through its
							// <br> is removed. The line must have a <br> after the token.
							int firstTokenIndex = text.IndexOf(specialCommand);
							int secondTokenIndex = text.IndexOf(NEW_LINE_SEPERATOR,firstTokenIndex);
							secondTokenIndex += 4; // "<br>".Length
							text = text.Remove(firstTokenIndex, secondTokenIndex - firstTokenIndex);
						}
						break;
					case "<TOKEN_PORTAL_REQUIRED_MEMBERSHIP>":
						portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						// For a member-only portal, the line is wrapped in <positive> or
						// <negative> depending on whether the player is subscribed or holds a
						// guest pass, and then the token is deleted.
						if (portalInfos != null && portalInfos.IsMemberOnly)
						{
							bool requirementValidated = (GameFlow.Subscribe || GameFlow.HasGuestPass);
							string boolReference = requirementValidated ? "positive" : "negative";
							int tokenFirstIndex = text.IndexOf(specialCommand);
							// The opening tag is inserted at the token's index, so the <br> search
							// from that same index still finds this line's end.
							text = text.Insert(tokenFirstIndex,string.Format("<{0}>", boolReference));
							int endLine = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							text = text.Insert(endLine,string.Format("</{0}>", boolReference));
							
							tokenFirstIndex = text.IndexOf(specialCommand);
							endLine = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							
							text = text.Replace(specialCommand, string.Empty);
						}
						else
						{
							// For any other portal, the span from the token through its <br> is
							// removed.
							string token = specialCommand;
							int tokenFirstIndex = text.IndexOf(token);
							int tokenSecondIndex = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							int distance = tokenSecondIndex - tokenFirstIndex + NEW_LINE_SEPERATOR.Length; // "<br>".Length
							text = text.Remove(tokenFirstIndex, distance);	
						}
						break;
					case "<TOKEN_PORTAL_REQUIRED_ITEM>":
						portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						// Only the first entry of Conditions is read, both for the required item
						// list and for its AND/OR operator.
						if (portalInfos != null && portalInfos.RequireItem())
						{
							bool item = portalInfos.PlayerHasRequiredItem();
							string itemStatus = item ? "positive" : "negative";
							int tokenFirstIndex = text.IndexOf(specialCommand);
							text = text.Insert(tokenFirstIndex, string.Format("<{0}>", itemStatus));
							int endLine = text.IndexOf(NEW_LINE_SEPERATOR, tokenFirstIndex);
							text = text.Insert(endLine, string.Format("</{0}>", itemStatus));

							tokenFirstIndex = text.IndexOf(specialCommand);
							endLine = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							string itemListValue = string.Empty;
							// The localized and/or word is padded with spaces. Items A and B under
							// AND are joined as 'A and B' in the localized wording.
							string separator = portalInfos.Conditions[0].OperatorItem == QuestConditionOp.AND ? SENTENCE_AND : SENTENCE_OR;
							separator = " " + separator + " ";
							itemListValue = String.Join(separator, portalInfos.Conditions[0].RequiredItems.ToArray());
							// Fills a separate value placeholder, which can sit anywhere in the
							// text, not only on this line.
							text = text.Replace("<TOKEN_PORTAL_REQUIRED_ITEM_VALUE>", itemListValue);

							text = text.Replace(specialCommand, string.Empty);
						}
						else
						{
							string token = specialCommand;
							int tokenFirstIndex = text.IndexOf(token);
							int tokenSecondIndex = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							int distance = tokenSecondIndex - tokenFirstIndex + NEW_LINE_SEPERATOR.Length; // "<br>".Length
							text = text.Remove(tokenFirstIndex, distance);	
						}
						break;
					case "<TOKEN_PORTAL_REQUIRED_QUEST>":
						portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
						if (portalInfos != null && portalInfos.RequireQuest())
						{
							// Same pattern for quests: the line is colored by completion, and the
							// required quest names are joined with the first condition's operator
							// word.
							bool requirementValidated = portalInfos.PlayerHasCompletedRequiredQuest();
							string boolReference = requirementValidated ? "positive" : "negative";
							int tokenFirstIndex = text.IndexOf(specialCommand);
							text = text.Insert(tokenFirstIndex,string.Format("<{0}>", boolReference));
							int endLine = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							text = text.Insert(endLine,string.Format("</{0}>", boolReference));

							string questListValue = string.Empty;
							string separator = portalInfos.Conditions[0].OperatorQuest == QuestConditionOp.AND ? SENTENCE_AND : SENTENCE_OR;
							separator = " " + separator + " ";
							questListValue = String.Join(separator, portalInfos.Conditions[0].RequiredQuests.ToArray());
							text = text.Replace("<TOKEN_PORTAL_REQUIRED_QUEST_VALUE>", questListValue);
							text = text.Replace(specialCommand, string.Empty);
						}
						else
						{
							string token = specialCommand;
							int tokenFirstIndex = text.IndexOf(token);
							int tokenSecondIndex = text.IndexOf(NEW_LINE_SEPERATOR,tokenFirstIndex);
							int distance = tokenSecondIndex - tokenFirstIndex + NEW_LINE_SEPERATOR.Length; // "<br>".Length
							text = text.Remove(tokenFirstIndex, distance);	
						}
						break;
                    case "<TOKEN_MINIGAME_BEST_TIME>":
                        // The best time is -1 when the object has no PortalInfoProvider, so only
                        // values above 0 count as a record.
                        float value = GetBestTimeRecord(inspectedObject.InspectedObject);
						WorldGraphDefines.LevelInfo goDestInfo = GameFlow.WorldGraph.GetDestinationInfoLevel(GetPortalInfos(inspectedObject.InspectedObject));
						
                        if (value > 0)
                        {
							// Distance mini-games show the raw value with an m suffix. Other
							// mini-games format it with UITallyRowElement.FormatTime.
							if(goDestInfo.IsMonkeyBlast()){								
                                text = text.Replace("<INFO_BEST_TIME>", value.ToString() + "m").Replace("</TOKEN_MINIGAME_BEST_TIME>", string.Empty).Replace("<TOKEN_MINIGAME_BEST_TIME>", string.Empty);
								Debug.Log("text : " + text);
							}else{								
                                text = text.Replace("<INFO_BEST_TIME>", UITallyRowElement.FormatTime(value)).Replace("</TOKEN_MINIGAME_BEST_TIME>", string.Empty).Replace("<TOKEN_MINIGAME_BEST_TIME>", string.Empty);
							}
							
							// With a record, the no-record block is cut out with both of its tags.
							// Both tags must be present for Remove to succeed.
							int firstIndexNoBestValue = text.IndexOf("<INFO_NO_BEST_TIME>");
							int secondIndexNoBestValue = text.IndexOf("</INFO_NO_BEST_TIME>");
							text = text.Remove(firstIndexNoBestValue, secondIndexNoBestValue - firstIndexNoBestValue + "</INFO_NO_BEST_TIME>".Length);
						}
                        else
                        {
							// Without a record, only the markers are stripped. The no-record text
							// stays, and the best-time marker becomes empty.
							text = text.Replace("<INFO_NO_BEST_TIME>",string.Empty).Replace("</INFO_NO_BEST_TIME>",string.Empty).Replace("<INFO_BEST_TIME>", string.Empty).Replace("</TOKEN_MINIGAME_BEST_TIME>", string.Empty).Replace("<TOKEN_MINIGAME_BEST_TIME>", string.Empty);
						}
                        break;
                    case "<TOKEN_MINIGAME_YOUR_MEDAL>":
                        PortalInfos goInfo = GetPortalInfos(inspectedObject.InspectedObject);						
						goDestInfo = GameFlow.WorldGraph.GetDestinationInfoLevel(goInfo);

                        value = GetBestTimeRecord(inspectedObject.InspectedObject);

						if(value > 0)
						{
                            // The mini-game ranking picks the medal from the destination name and
                            // the best value. Icons are looked up as BigMedal followed by the
                            // medal's integer value.
                            MedalType medalType = GameFlow.MinigameRanking.GetMedal(goDestInfo.Name, value);      
						    string imageIcon = string.Empty;
						    if(medalType != MedalType.NONE)
						    {
						        Texture2D testItemIcon = GameFlow.IconBankManager.GetItemIcon("BigMedal" + (int)medalType);
						        if (testItemIcon != null)
						        {
							        int iconReferenceIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.IconBankManager.GetItemIcon("BigMedal" + (int)medalType)) + 1;
							        imageIcon = "<icon index = " + iconReferenceIndex.ToString().PadLeft(2, '0') + " size = " + "049X021" + " align = right>";
						        }      
						        else
						        {
							        imageIcon = string.Empty;
						        }
						    }
						
						    // With no medal, or no icon for it, the medal marker becomes empty
						    // while the rest of the block's text stays.
						    text = text.Replace("<INFO_YOUR_MEDAL>", imageIcon).Replace("<TOKEN_MINIGAME_YOUR_MEDAL>", string.Empty).Replace("</TOKEN_MINIGAME_YOUR_MEDAL>",string.Empty);
						}
						else{
						
							text = text.Replace("<INFO_YOUR_MEDAL>", string.Empty).Replace("</TOKEN_MINIGAME_YOUR_MEDAL>", string.Empty).Replace("<TOKEN_MINIGAME_YOUR_MEDAL>",string.Empty);
						}
						
                        break;

                    // Inserts each medal icon just before its marker, then replaces the marker
                    // with that medal's target in <f3>...</f>. Without portal info, all of these
                    // tags stay in the text.
                    case "<TOKEN_MINIGAME_MEDALS>":
                        goInfo = GetPortalInfos(inspectedObject.InspectedObject);
                        if (goInfo != null)
                        {
							goDestInfo = GameFlow.WorldGraph.GetDestinationInfoLevel(goInfo);
						    string image = string.Empty;
						    // The index is taken before the gold icon is inserted, so the icon
						    // lands just before <INFO_GOLD>. Each marker must exist, or Insert
						    // throws on index -1.
						    int levelIndex = text.IndexOf("<INFO_GOLD>");
						    Texture2D testItemIcon = GameFlow.IconBankManager.GetItemIcon("SmallGoldMedal");
						
						    if (testItemIcon != null)
						    {
							    int iconReferenceIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.IconBankManager.GetItemIcon("SmallGoldMedal")) + 1;
                                image = "<icon index = " + iconReferenceIndex.ToString().PadLeft(2, '0') + " size = " + "049X021" + ">";
						    }
						    else
						    {
							    image = string.Empty;
						    }
						    text = text.Insert(levelIndex, image);
							
							if(goDestInfo.IsMonkeyBlast()){
								// Distance mini-games print the raw target followed by 'm '. Other
								// mini-games pass it through FormatTime.
								text = text.Replace("<INFO_GOLD>", "<f3>" + GameFlow.MinigameRanking.GetTimeForMedal(MedalType.GOLD,goDestInfo.Name) + "m </f>");
							}else{
						        text = text.Replace("<INFO_GOLD>", "<f3>" + UITallyRowElement.FormatTime(GameFlow.MinigameRanking.GetTimeForMedal(MedalType.GOLD,goDestInfo.Name)) + "</f>");
							}
						
						    levelIndex = text.IndexOf("<INFO_SILVER>");
						    testItemIcon = GameFlow.IconBankManager.GetItemIcon("SmallSilverMedal");
						
						    if (testItemIcon != null)
						    {
							    int iconReferenceIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.IconBankManager.GetItemIcon("SmallSilverMedal")) + 1;
                                image = "<icon index = " + iconReferenceIndex.ToString().PadLeft(2, '0') + " size = " + "049X021" + ">";
						    }
						    else
						    {
							    image = string.Empty;
						    }
						    text = text.Insert(levelIndex, image);
							
							if(goDestInfo.IsMonkeyBlast()){
								text = text.Replace("<INFO_SILVER>", "<f3>" + GameFlow.MinigameRanking.GetTimeForMedal(MedalType.SILVER,goDestInfo.Name)  + "m </f>");
							}else{
						        text = text.Replace("<INFO_SILVER>", "<f3>" + UITallyRowElement.FormatTime(GameFlow.MinigameRanking.GetTimeForMedal(MedalType.SILVER,goDestInfo.Name)) + "</f>");
							}
						
						    levelIndex = text.IndexOf("<INFO_BRONZE>");
						    testItemIcon = GameFlow.IconBankManager.GetItemIcon("SmallBronzeMedal");
						
						    if (testItemIcon != null)
						    {
							    int iconReferenceIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.IconBankManager.GetItemIcon("SmallBronzeMedal")) + 1;
                                image = "<icon index = " + iconReferenceIndex.ToString().PadLeft(2, '0') + " size = " + "049X021" + ">";
						    }
						    else
						    {
							    image = string.Empty;
						    }
						    text = text.Insert(levelIndex, image);
							
							if(goDestInfo.IsMonkeyBlast()){
								text = text.Replace("<INFO_BRONZE>", "<f3>" + GameFlow.MinigameRanking.GetTimeForMedal(MedalType.BRONZE,goDestInfo.Name) + "m </f>");
							}else{
						        text = text.Replace("<INFO_BRONZE>", "<f3>" + UITallyRowElement.FormatTime(GameFlow.MinigameRanking.GetTimeForMedal(MedalType.BRONZE,goDestInfo.Name)) + "</f>");
							}
							
						    text = text.Replace("</TOKEN_MINIGAME_MEDALS>", string.Empty).Replace("<TOKEN_MINIGAME_MEDALS>", string.Empty);
                        }
                        break;
                        #endregion
                        #region Enemy's Token
                    case "<TOKEN_ENEMY_LEVEL>":
                        string enemyLevel = inspectedObject.InspectedObject.GetComponent<EnemyController>().Level.ToString();
                        text = text.Replace(specialCommand, enemyLevel);
                        break;
                    case "<TOKEN_ENEMY_HP>":
                        string enemyHp = inspectedObject.InspectedObject.GetComponent<InterObjStatus>().Health.ToString();
                        text = text.Replace(specialCommand, enemyHp);
                        break;
                    case "<TOKEN_ENEMY_MAX_HP>":
                        string enemyMaxHp = inspectedObject.InspectedObject.GetComponent<InterObjStatus>().MaxHealth.ToString();
                        text = text.Replace(specialCommand, enemyMaxHp);
                        break;
                    case "<TOKEN_ENEMY_RESIST>":
                        string resistText = string.Empty;
                        int resist = inspectedObject.InspectedObject.GetComponent<EnemyController>().GetDefenceValue();
                        // ConvertEffectTypeToIconIndex counts from one, so 1 is subtracted to
                        // index EffectIconList. The inspector index then gets 1 added for the icon
                        // tag.
                        int resistIconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(ItemEffectType.DefenseGeneral) - 1;
                        int atkIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[resistIconIndex]) + 1;
                        // The defense icon is followed by a space and the enemy's defence value.
                        resistText = "<icon index = " + atkIndex.ToString().PadLeft(2, '0') + " size = 030X030>";
                        resistText += " " + resist;
                        text = text.Replace(specialCommand, resistText);
                        break;
                        #endregion
                        #region Item's Token
                    // The <SPECIAL_ABILITY> block is taken out of the text. When it is not empty,
                    // it is placed after an Ability: label in a two-column layout; otherwise the
                    // token's section is removed.
                    case "<TOKEN_ITEM_PET_ABILITY>":
                        //we are in InspectSection's text
                        string abilityPetText = GetTextFromTag(ref text, "<SPECIAL_ABILITY>", true);

                        //if we have a special ability we override the inspect text
                        if (abilityPetText != string.Empty && abilityPetText.Length > 0)
                        {
                            abilityPetText.TrimEnd();
                            // Strips a <br> followed by exactly one trailing character. 'Bite<br>
                            // ' has <br> at Length - 5 and becomes 'Bite'. A text that ends in
                            // <br> itself is left alone.
                            if (abilityPetText.Contains("<br>") && abilityPetText.Substring(abilityPetText.Length - NEW_LINE_SEPERATOR.Length - 1, NEW_LINE_SEPERATOR.Length) == NEW_LINE_SEPERATOR)
                                abilityPetText = abilityPetText.Remove(abilityPetText.Length - (NEW_LINE_SEPERATOR.Length + 1));

                            string tmpText = "<f2><*FText algmt=MiddleLeft fixedY=40 text=Ability:><*FText algmt=MiddleLeft fixedY=40 fixedX=20 icon=NONE><f2>" +
                                    "<PetAbility><*FText algmt=MiddleLeft fixedX=MAX fixedY=40 text=" + abilityPetText + "></PetAbility>";

                            text = text.Replace(specialCommand, tmpText);

                        }//else we remove the tag
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    // Same handling for <SPECIAL_ABILITY_DESC>, inserted as it is, without the
                    // label layout.
                    case "<TOKEN_ITEM_PET_ABILITY_DESC>":
                        //we are in InspectSection's text
                        string abilityPetDescText = GetTextFromTag(ref text, "<SPECIAL_ABILITY_DESC>", true);

                        //if we have a special ability we override the inspect text
                        if (abilityPetDescText != string.Empty && abilityPetDescText.Length > 0)
                        {
                            abilityPetDescText.TrimEnd();
                            if (abilityPetDescText.Contains("<br>") && abilityPetDescText.Substring(abilityPetDescText.Length - NEW_LINE_SEPERATOR.Length - 1, NEW_LINE_SEPERATOR.Length) == NEW_LINE_SEPERATOR)
                                abilityPetDescText = abilityPetDescText.Remove(abilityPetDescText.Length - (NEW_LINE_SEPERATOR.Length + 1));

                            text = text.Replace(specialCommand, abilityPetDescText);

                        }//else we remove the tag
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    // Same extraction of <SPECIAL_ABILITY> from the text being processed, inserted
                    // without any layout.
                    case "<TOKEN_ITEM_SPECIAL_ABILITY>":
                        //we are in InspectSection's text
                        string abilityText = GetTextFromTag(ref text, "<SPECIAL_ABILITY>", true);

                        //if we have a special ability we override the inspect text
                        if (abilityText != string.Empty && abilityText.Length > 0)
                        {
                            abilityText.TrimEnd();
                            if (abilityText.Contains("<br>") && abilityText.Substring(abilityText.Length - NEW_LINE_SEPERATOR.Length - 1, NEW_LINE_SEPERATOR.Length) == NEW_LINE_SEPERATOR)
                                abilityText = abilityText.Remove(abilityText.Length - (NEW_LINE_SEPERATOR.Length + 1));

                            text = text.Replace(specialCommand, abilityText);

                        }//else we remove the tag
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    case "<TOKEN_PET_ITEM_SPECIAL_ABILITY>":
                        //we are in the text of the InspectSection from the item
                        string description = inspectedObject.Description;
                        // Reads the block from a local copy of the object's Description, so
                        // neither the description nor the text being processed loses it here.
                        string petAbilityText = GetTextFromTag(ref description, "<SPECIAL_ABILITY>", false);

                        //if we have a special ability we override the inspect text
                        if (petAbilityText != string.Empty && petAbilityText.Length > 0)
                        {
                            petAbilityText.TrimEnd();
                            if (petAbilityText.Contains("<br>") && petAbilityText.Substring(petAbilityText.Length - NEW_LINE_SEPERATOR.Length - 1, NEW_LINE_SEPERATOR.Length) == NEW_LINE_SEPERATOR)
                                petAbilityText = petAbilityText.Remove(petAbilityText.Length - (NEW_LINE_SEPERATOR.Length + 1));

                            text = text.Replace(specialCommand, petAbilityText);

                        }
                        else //else we remove the tag
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    case "<TOKEN_ITEM_RARITY_ICON>":
                        // RarityId counts from one: rarity 1 uses the first background.
                        Texture tex = GameFlow.HUDWindow.InspRarityBackground[inspectedObject.ItemDescription.RarityId - 1];
                        if (tex != null)
                        {
                            string rarityIconDescTag = string.Empty;
                            int rarityIconIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(tex);
                            rarityIconIndex += 1;
                            // Right-aligned rarity badge, using the registered index plus one.
                            rarityIconDescTag = "<icon index = " + rarityIconIndex.ToString().PadLeft(2, '0') + " size = 094X025 align = right>";
                            text = text.Replace(specialCommand, rarityIconDescTag);
                        }
                        else //else we remove the tag
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    case "<TOKEN_ITEM_SLOT_NAME>":
                        // The subcategory maps to an equipment slot whose integer value indexes
                        // the HUD's slot names and slot icons.
                        A2m.Server.EquipmentSlots target = GameFlow.HUDWindow.ConvertSubCategoryToEquipmentSlot(inspectedObject.ItemDescription.SubCategoryId);
                        if (target != A2m.Server.EquipmentSlots.None)
                        {
                            string equipmentSlotName = GameFlow.HUDWindow.EquipementSlotName[(int)target];
                            text = text.Replace(specialCommand, equipmentSlotName);
                        }
                        else //else we remove the tag
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }

                        break;
                    case "<TOKEN_ITEM_SLOT_ICON>":
                        target = GameFlow.HUDWindow.ConvertSubCategoryToEquipmentSlot(inspectedObject.ItemDescription.SubCategoryId);
                        if (target != A2m.Server.EquipmentSlots.None)
                        {
                            Texture tmpTex = GameFlow.HUDWindow.EquipementSlotIcon[(int)target];
                            int iconIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(tmpTex);
                            iconIndex += 1;
                            string slotIconString = "<icon index = " + iconIndex.ToString().PadLeft(2, '0') + " size = 035X035 align = right>";
                            text = text.Replace(specialCommand, slotIconString);
                        }
                        break;

                    case "<TOKEN_ITEM_TRIBE_REQUIREMENT>":
						
                        // Always removes the token's whole line, so this token never shows.
                        RemoveCommandText(text.IndexOf(specialCommand), ref text);
                        break;

                    // When the player meets the level requirement, the nearest <InspectSpecial>
                    // before the token and the first </InspectSpecial> after it are removed,
                    // dropping that emphasis. In every case the token becomes the required level.
                    case "<TOKEN_ITEM_REQUIREMENT>":
						//On part du principe que les handlers ont déjà été lancés et que GameFlow.Player est déjà set
						if(GameFlow.Player != null && GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel >= inspectedObject.ItemDescription.LevelRequired)
						{
							
						    int requirementIndex = text.IndexOf("<TOKEN_ITEM_REQUIREMENT>");
						    
						    if (requirementIndex != -1)
						    {
						        int last = text.LastIndexOf("<InspectSpecial>", requirementIndex);
						        if (last != -1)
						        {
						            text = text.Remove(last, "<InspectSpecial>".Length);
						
						            last = text.IndexOf("</InspectSpecial>", requirementIndex);
						            text = text.Remove(last, "</InspectSpecial>".Length);
						        }
						    }
						}
						
                        text = text.Replace(specialCommand, inspectedObject.ItemDescription.LevelRequired.ToString());
                        break;
                    case "<TOKEN_ITEM_BIND_TYPE>":
                        // Bound items and items priced in chest currency show the localized
                        // binding text. Any other item loses the token's section.
                        if (inspectedObject.ItemDescription.IsItemBound() || inspectedObject.ItemDescription.Currency == CurrencyType.Currency_Chest)
                            text = text.Replace(specialCommand, UI_BINDING);
                        else //else we remove the tag
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    case "<TOKEN_ITEM_CONSUMMABLE_SPECIAL_EFFECT>":
                        // The <EFFECT> block is always taken out of the text. It returns in place
                        // of the token only if it is not empty.
                        string effectText = GetTextFromTag(ref text, "<EFFECT>", true);
                        if (effectText.Contains("<ITEM_EFFECT_VALUE>") && GameFlow.Player != null)
                        {
                            int itemBonus = 0;
                            List<ItemEffect> effects = ProgressionScalingHandler.FilterEffects(inspectedObject.ItemDescription, null);
                            // <ITEM_EFFECT_VALUE> becomes a summed bonus. If FilterEffects returns
                            // effects, each adds the player's base value for its type. Otherwise,
                            // each item effect adds its type's base value plus its own Value. For
                            // example, two effects whose types have base 10, with values 5 and 3,
                            // give 10 + 5 + 10 + 3 = 28.
                            if (effects.Count > 0)
                            {
                                effects.ForEach(effect =>
                                {
                                    itemBonus += GameFlow.SlaveController.StatusEffectsManager.GetBaseEffectValue(effect.Type);                                    
                                });
                            }
                            else
                            {
                                inspectedObject.ItemDescription.ItemEffects.ForEach(effect =>
                                {
                                    itemBonus += GameFlow.SlaveController.StatusEffectsManager.GetBaseEffectValue(effect.Type);
                                    itemBonus += effect.Value;
                                });
                            }

                            effectText = effectText.Replace("<ITEM_EFFECT_VALUE>", itemBonus.ToString());
                        }

                        if (effectText != string.Empty)
                        {
                            text = text.Replace(specialCommand, effectText);
                        }//else we remove the tag
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    case "<TOKEN_ITEM_DURATION>":
                        // Uses the longest effect duration. Durations 30 and 120 give 120, which
                        // ConvertDurationToTextValue shows as the minute text for 2, a space, and
                        // the second text for 0.
                        int duration = 0;
                        if (inspectedObject.ItemDescription != null && inspectedObject.ItemDescription.ItemEffects.Count > 0)
                        {
                            foreach (ItemEffect effect in inspectedObject.ItemDescription.ItemEffects)
                            {
                                if (effect.Duration > duration)
                                    duration = effect.Duration;
                            }
                        }
                        if (duration > 0)
                        {
                            text = text.Replace(specialCommand, ConvertDurationToTextValue(duration));
                        }
                        else //else we remove the tag
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    // Turns the block between the recipe tokens into a description of the item the
                    // recipe crafts, or removes the block when that item is unknown. The inspected
                    // object must carry a UIItemInspector with a GameItem.
                    case "<TOKEN_RECIPE_CRAFT_DESCRIPTION>":
                        UIItemInspector itemInspector = inspectedObject.InspectedObject.GetComponent<UIItemInspector>();

                        string recipeBuilder = string.Empty;

                        string endTextTag = "</TOKEN_RECIPE_CRAFT_DESCRIPTION>";
                        int firstTextTag = text.IndexOf(specialCommand);
                        int secondTextTag = text.IndexOf(endTextTag);
                                                
                        string tokenText = text.Substring(firstTextTag, secondTextTag - firstTextTag + endTextTag.Length);

                        A2m.Server.ItemDescription parentItem = GameGlobals.ItemHandler.GetItemFromId(itemInspector.GameItem.RecipeParentItemID);

                        if (parentItem != null)
                        {
                            // The inner text with the crafted item's name filled in, then a line
                            // break.
                            string itemNameText = tokenText.Replace(specialCommand, string.Empty).Replace(endTextTag, string.Empty);
                            itemNameText = itemNameText.Replace("<TOKEN_ITEM_CRAFT_NAME>", parentItem.ItemName);
                            recipeBuilder = itemNameText + NEW_LINE_SEPERATOR;

                            if (!String.IsNullOrEmpty(parentItem.DescriptionText))
                            {
                                recipeBuilder = recipeBuilder + parentItem.DescriptionText + NEW_LINE_SEPERATOR;
                                // The parent's <EFFECT> block is stripped from the built text, so
                                // its effect wording does not appear here.
                                GetTextFromTag(ref recipeBuilder, "<EFFECT>", true);
                            }

                            string craftEquipStart = "<TOKEN_CRAFT_EQUIP>";
                            string craftEquipEnd = "</TOKEN_CRAFT_EQUIP>";
                            int craftEquipTag = recipeBuilder.IndexOf(craftEquipStart);
                            int craftEquipEndTag = recipeBuilder.IndexOf(craftEquipEnd);
                            // A <TOKEN_CRAFT_EQUIP> block gets the slot name only for equipment,
                            // and is removed otherwise. Without one (an empty parent description
                            // among others) there is nothing to fill or remove.
                            string craftEquipString = craftEquipTag == -1 || craftEquipEndTag == -1 ? null : recipeBuilder.Substring(craftEquipTag, craftEquipEndTag - craftEquipTag + craftEquipEnd.Length);

                            if (craftEquipString != null && parentItem.CategoryId == ItemCategory.Equipment)
                            {
                                string slotSubCategoryLocalization = GetSlotSubcategoryLocalization(parentItem.SubCategoryId);
                                string itemCraftAndSlotName = craftEquipString.Replace("<TOKEN_CRAFT_SLOT>", slotSubCategoryLocalization)
                                    .Replace(craftEquipStart, string.Empty).Replace(craftEquipEnd, string.Empty);
                                recipeBuilder = recipeBuilder.Replace(craftEquipString, itemCraftAndSlotName);
                            }
                            else if (craftEquipString != null)
                            {
                                recipeBuilder = recipeBuilder.Replace(craftEquipString, string.Empty);
                            }
                            
							// Equipment gets one line per effect with a non-zero scaled value: an
							// icon, then the value. Other items get a single damage line when
							// their boost is above 0.
							if(parentItem.CategoryId == ItemCategory.Equipment)
							{
								int increase = 0;							
								List<ItemEffect> iseffect = ProgressionScalingHandler.FilterEffects(parentItem,null);								
								recipeBuilder += "<br>" ;
		                        foreach (ItemEffect effect in iseffect)
       		                    {    
           		                    int totalAmount = 0;
									totalAmount = ProgressionScalingHandler.ComputeEffectValue(parentItem,effect.Type);
                   		            if (totalAmount != 0)
                       		        {    
                           		        // Effects whose icon index falls outside EffectIconList
                           		        // are skipped. FText icon attributes use the registered
                           		        // index as returned, without the plus one used in <icon>
                           		        // tags.
                           		        int effectIconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(effect.Type) - 1;
                               		    int index = -1;
                                   		if (effectIconIndex < GameFlow.HUDWindow.EffectIconList.Count && effectIconIndex >= 0)
                                   		{
                                       		index = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[effectIconIndex]);
                                       		recipeBuilder += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + index.ToString().PadLeft(2, '0') + ">";	
                                       		recipeBuilder += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + totalAmount.ToString() + "></f>";
                                        	recipeBuilder += NEW_LINE_SEPERATOR;
                                        	++increase;
                                   		}
                       	 	        }
								}
				            }
							else
							{
								int totalAmount = ItemProcessor.ComputeItemBoost(parentItem);
								// Non-equipment items use the element tied to their tribe, and
								// that element's damage effect, to choose the icon.
								A2m.Server.Elemental elem = StatusEffects.GetTribeAssociatedElement(parentItem.Tribe);
	                            int effectIconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(GameFlow.StatusEffects.GetEffect(elem, ItemEffectCategory.Damage)) - 1;
	                            int index = -1;
	                            if (totalAmount > 0 && effectIconIndex < GameFlow.HUDWindow.EffectIconList.Count && effectIconIndex >= 0)
							    {
									index = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[effectIconIndex]);
									recipeBuilder += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + index.ToString().PadLeft(2, '0') + ">";
									recipeBuilder += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + totalAmount.ToString() + "></f>";
							    }
							}
							
                        }
                        
                        // Replaces the whole tagged block, so with no parent item the block simply
                        // disappears.
                        text = text.Replace(tokenText, recipeBuilder);
                        break;
                    // Keeps the block's inner text only when the crafted item is already in the
                    // player's recipe list.
                    case "<TOKEN_RECIPE_ALREADY_LEARNED>":
                        UIItemInspector itemInspector1 = inspectedObject.InspectedObject.GetComponent<UIItemInspector>();

                        string alreadyLearnedText = string.Empty;
                        endTextTag = "</TOKEN_RECIPE_ALREADY_LEARNED>";
                        firstTextTag = text.IndexOf(specialCommand);
                        secondTextTag = text.IndexOf(endTextTag);
                        tokenText = text.Substring(firstTextTag, secondTextTag - firstTextTag + endTextTag.Length);


                        A2m.Server.ItemDescription parentItem1 = GameGlobals.ItemHandler.GetItemFromId(itemInspector1.GameItem.RecipeParentItemID);

                        if (parentItem1 != null)
                        {
                            CharacterData player = GameGlobals.CharacterInfos.PlayerInfos.Character;
                            bool found = false;
                            // Linear search by item id; the first match ends it.
                            for (int i = 0; i < player.RecipeList.List.Count; i++)
                            {
                                A2m.Server.Recipe aRecipe = player.RecipeList.List[i];
                                if (aRecipe.ItemDescription.ItemId == parentItem1.ItemId)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                            {
                                alreadyLearnedText = tokenText.Replace(specialCommand, string.Empty).Replace(endTextTag, string.Empty);
                            }
                            else
                            {
                                // Prefixing <br> makes the Replace below remove the block together
                                // with a <br> directly before it. If no <br> precedes the block,
                                // nothing is removed.
                                tokenText = tokenText.Insert(0, "<br>");
                            }
                        }

                        // With no parent item, tokenText is unchanged and alreadyLearnedText is
                        // empty, so the block is removed.
                        text = text.Replace(tokenText, alreadyLearnedText);
                        break;
                    case "<TOKEN_KEY_LEVEL_RECOMMENDED>":
                        UIItemInspector itemInspector2 = inspectedObject.InspectedObject.GetComponent<UIItemInspector>();

                        // The key's prefab name is converted to a level name, and that level's
                        // difficulty drives the recommended range.
                        string prefabName = NamingConventionManager.GetItemNameFrom(NamingConventionManager.NameFrom.Key, itemInspector2.GameItem.PrefabName);

                        WorldGraphDefines.LevelInfo prefabInfo = GameFlow.WorldGraph.GetInfoLevel(prefabName);
                        string levelRecommended = specialCommand;
                        string levelRecommendedEnd = "</TOKEN_KEY_LEVEL_RECOMMENDED>";
                        int indexRecommended = text.IndexOf(levelRecommended);
                        int indexEndRecommended = text.IndexOf(levelRecommendedEnd);
                        string pieceOfRecomend = text.Substring(indexRecommended, indexEndRecommended - indexRecommended + levelRecommendedEnd.Length);
                        // Difficulty above 1 shows the range, as for portal trails. Otherwise the
                        // whole block is dropped.
                        if (prefabInfo.IsValid() && prefabInfo.Difficulty > 1)
                        {
                            string trailTextToDisplay = pieceOfRecomend.Replace(levelRecommended, string.Empty);
                            trailTextToDisplay = trailTextToDisplay.Replace(levelRecommendedEnd, string.Empty);
                            trailTextToDisplay = GetLevelRangeText(trailTextToDisplay, prefabInfo.Difficulty,  true);
                            text = text.Replace(pieceOfRecomend, trailTextToDisplay);
                        }
                        else
                        {
                            string noLevelText = string.Empty;
                            text = text.Replace(pieceOfRecomend, noLevelText);
                        }
                        break;
                    case "<TOKEN_ITEM_COSTUME_PACK_CONTENT>":
                        string packCostumeDescriptor = string.Empty;
                        List<int> outfitToIgnore = new List<int>();
                        // <ITEM_ID> lists ids separated by dots. '12.57.x' gives 12 and 57,
                        // skipping anything that is not a number, and those items are left out of
                        // the pack list. The block is read but not removed.
                        string firstParam = GetTextFromTag(ref text, "<ITEM_ID>", false);

                        string[] firstParams = firstParam.Split('.');
                        foreach (string str in firstParams)
                        {
                            int number;
                            if (int.TryParse(str, out number))
                            {
                                outfitToIgnore.Add(number);
                            }
                        }

                        Dictionary<int, int> itemsIdInPack = GameFlow.VendorCatalogsXML.GetSuperPacksItemQuantityMap(inspectedObject.ItemDescription.ItemId);
                        // Each remaining pack item adds '<br>' and its name. Nested costume packs
                        // are colored yellow through a throwaway TextStyle, and the item id
                        // checked below also gets ' x' and its quantity.
                        foreach (KeyValuePair<int, int> item in itemsIdInPack)
                        {
                            A2m.Server.ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(item.Key);
                            if (itemDesc != null && !outfitToIgnore.Contains(itemDesc.ItemId))
                            {
                                string itemName = itemDesc.ItemName;
                                if (itemDesc.SubCategoryId == ItemSubCategory.CostumePack)
                                {
                                    TextProcessor.TextStyle yellowColor = new TextProcessor.TextStyle()
                                    {
                                        Color = Color.yellow
                                    };
                                    itemName = yellowColor.Tokenize(itemName);

                                }

                                //HighTier VIPPass add number of pass available
                                if (itemDesc.ItemId == 73661808)
                                {
                                    itemName = itemName + " x" + item.Value;

                                }

                                packCostumeDescriptor = packCostumeDescriptor + "<br>" + itemName;
                            }
                        }

                        // An empty list removes the token's section.
                        if (!String.IsNullOrEmpty(packCostumeDescriptor))
                        {
                            text = text.Replace(specialCommand, packCostumeDescriptor);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    case "<TOKEN_ITEM_COSTUME_PACK_ITEM>":
                        string packCostumeSingleItemDescriptor = string.Empty;
                        List<int> outfitId = new List<int>();
                        // Here <ITEM_ID> is removed from the text, and its ids are the items whose
                        // names get listed.
                        string firstParam1 = GetTextFromTag(ref text, "<ITEM_ID>", true);

                        string[] firstParams1 = firstParam1.Split('.');
                        foreach (string str in firstParams1)
                        {
                            int number;
                            if (int.TryParse(str, out number))
                            {
                                outfitId.Add(number);
                            }
                        }

                        foreach (int itemId in outfitId)
                        {
                            A2m.Server.ItemDescription itemNameDesc = GameGlobals.ItemHandler.GetItemFromId(itemId);
                            if (itemNameDesc != null)
                            {
                                packCostumeSingleItemDescriptor = packCostumeSingleItemDescriptor + "<br>" + itemNameDesc.ItemName;
                            }
                        }

                        if (packCostumeSingleItemDescriptor != string.Empty)
                        {
                            text = text.Replace(specialCommand, packCostumeSingleItemDescriptor);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    // Shows the highest LevelRequired among the pack's items. If none is above 0,
                    // the token's line is removed.
                    case "<TOKEN_ITEM_KEY_PACK_REQUIREMENT>":
                        int levelRequirement = 0;
                        List<int> itemsId = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(inspectedObject.ItemDescription.ItemId);
                        foreach (int itemId in itemsId)
                        {
                            A2m.Server.ItemDescription itemLevel = GameGlobals.ItemHandler.GetItemFromId(itemId);
                            if (itemLevel != null && itemLevel.LevelRequired > levelRequirement)
                            {
                                levelRequirement = itemLevel.LevelRequired;
                            }
                        }

                        if (levelRequirement > 0)
                        {
                            text = text.Replace(specialCommand, levelRequirement.ToString());
                        }
                        else
                        {
                            RemoveCommandText(text.IndexOf(specialCommand), ref text);
                        }

                        break;
                    // For each pack item whose key maps to a level with an in-game name, adds that
                    // level's tribe icon and name as one row. No rows removes the token's line.
                    case "<TOKEN_ITEM_KEY_PACK_TRAILS>":
                        string packItemTrailDescriptor = string.Empty;
                        List<int> itemsIdInPackTrail = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(inspectedObject.ItemDescription.ItemId);
                        foreach (int itemId in itemsIdInPackTrail)
                        {
                            A2m.Server.ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(itemId);
                            if (itemDesc != null)
                            {
                                string prefabNameTrail = NamingConventionManager.GetItemNameFrom(NamingConventionManager.NameFrom.Key, itemDesc.PrefabName);

                                WorldGraphDefines.LevelInfo prefabInfoTrail = GameFlow.WorldGraph.GetInfoLevel(prefabNameTrail);
                                if (prefabInfoTrail != null && !string.IsNullOrEmpty(prefabInfoTrail.InGameName))
                                {
                                    //We request the tribe of the trail
                                    int index = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.TribeIcon[(int)prefabInfoTrail.Tribe]);
                                    packItemTrailDescriptor = packItemTrailDescriptor + "<*FText algmt=MiddleCenter fixedX=" + 60 + " fixedY=" + (48) + " icon=" + index.ToString().PadLeft(2, '0') + ">";
                                    packItemTrailDescriptor = packItemTrailDescriptor + "<f2><*FText algmt=MiddleLeft fixedX=MAX fixedY=" + (48) + " text=" + prefabInfoTrail.InGameName.ToString() + "></f>";
                                }
                            }
                        }

                        if (packItemTrailDescriptor != string.Empty)
                        {
                            text = text.Replace(specialCommand, packItemTrailDescriptor);
                        }
                        else
                        {
                            RemoveCommandText(text.IndexOf(specialCommand), ref text);
                        }
                        break;
                    // The localized slot name, followed by the rarity name wrapped in a tag named
                    // after the lowercased ItemRarity value for RarityId.
                    case "<TOKEN_ITEM_WEARABLE_SLOT>":
                        string categorizedName = GetSlotSubcategoryLocalization(inspectedObject.ItemDescription.SubCategoryId);
                        categorizedName = categorizedName + "<" + ((ItemRarity) inspectedObject.ItemDescription.RarityId).ToString().ToLower() + "> <BR>Rarity: " + inspectedObject.ItemDescription.RarityName +
                                          "</" + ((ItemRarity)inspectedObject.ItemDescription.RarityId).ToString().ToLower() + ">";
                        text = text.Replace(specialCommand, categorizedName);
                          
                        break;
                    // One row per scaled effect with a non-zero value. When this item is not the
                    // one equipped in its subcategory, the difference from the equipped item
                    // follows in color: 12 against an equipped 8 adds (+4) as positive, and 12
                    // against 15 adds (-3) as negative.
                    case "<TOKEN_ITEM_WEARABLE_EFFECTS>":
                        string detailEffect = string.Empty;

                        List<ItemEffect> wearableEffects = ProgressionScalingHandler.FilterEffects(inspectedObject.ItemDescription, null);
                        int increaseCount = 0;

                        ItemSubCategory itemSubCategoryEquipped = inspectedObject.ItemDescription.SubCategoryId;
                        bool IsItemSetInTheSlot = false;
                        ItemDescription itemEquipped = null;                       
                        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.EquipedItems.ContainsKey(itemSubCategoryEquipped))
                        {
                            //On verifie si l'item est equipé dans le bon slot (au cas ou le joueur aurait 2 armes equipé)
                            IsItemSetInTheSlot = inspectedObject.ItemDescription.ItemId == GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.EquipedItems[itemSubCategoryEquipped].ItemId;
                            itemEquipped = GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.EquipedItems[itemSubCategoryEquipped];
                        }                        

                        foreach (ItemEffect effect in wearableEffects)
                        {
                            int totalAmount = 0;
                            int equippedAmount = 0;
                            totalAmount = ProgressionScalingHandler.ComputeEffectValue(inspectedObject.ItemDescription, effect.Type);                            
                            // With nothing equipped in the subcategory, the equipped value is 0,
                            // so the whole value shows as a gain.
                            equippedAmount = itemEquipped == null ? 0 : ProgressionScalingHandler.ComputeEffectValue(itemEquipped, effect.Type);
                            int equimentGap = totalAmount - equippedAmount;

                            if (totalAmount != 0)
                            {
                                int effectIconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(effect.Type) - 1;
                                int index = -1;
                                if (effectIconIndex < GameFlow.HUDWindow.EffectIconList.Count && effectIconIndex >= 0)
                                {
                                    index = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[effectIconIndex]);
                                    detailEffect += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + index.ToString().PadLeft(2, '0') + ">";
                                    detailEffect += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + totalAmount.ToString() + "></f>";
                                    if ((!IsItemSetInTheSlot) && (equimentGap > 0))
                                        AddColorText(ref detailEffect, "<f3><*FText algmt=MiddleCenter fixedX=MAX fixedY=50 text=(+" + equimentGap + ")></f>", ColorTypeEnum.Positive);
                                    else if ((!IsItemSetInTheSlot) && (equimentGap < 0))
                                        AddColorText(ref detailEffect, "<f3><*FText algmt=MiddleCenter fixedX=MAX fixedY=50 text=(" + equimentGap + ")></f>", ColorTypeEnum.Negative);
                                    detailEffect += NEW_LINE_SEPERATOR;
                                    ++increaseCount;
                                }
                            }
                        }

                        //Remove the last NEW_LINE_SEPERATOR
                        int newLine = detailEffect.LastIndexOf(NEW_LINE_SEPERATOR,detailEffect.Length);
                        // Every row ends in <br>, so the last <br> found is the trailing one, and
                        // only that one is removed.
                        if(newLine != -1)
                            detailEffect = detailEffect.Remove(newLine, NEW_LINE_SEPERATOR.Length);

                        if (!String.IsNullOrEmpty(detailEffect))
                        {
                            text = text.Replace(specialCommand, detailEffect);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }

                        break;
                    case "<TOKEN_ITEM_ABILITY_TOTAL_POWER>":
                        int powerGain = GameFlow.SlaveController.StatusEffectsManager.ComputeTotalEffectValue(inspectedObject.ItemDescription);
                        text = text.Replace(specialCommand, powerGain.ToString());

                        break;
                    case "<TOKEN_ITEM_ABILITY_HOTKEY_EFFECT>":
                        string abilityIconHotkey = string.Empty;
                        // Shows the item's boost when it is above 0. The icon is named by the hash
                        // of the effect type's type name plus its value name, prefixed with
                        // ItemProcessor., instead of by an inspector index.
                        int itemHotkeybonus = ItemProcessor.ComputeItemBoost(inspectedObject.ItemDescription);
                        if (itemHotkeybonus > 0)
                        {
                            Elemental itemAbilityElement = StatusEffects.GetTribeAssociatedElement(inspectedObject.ItemDescription.Tribe);
                            ItemEffectType ability = GameFlow.StatusEffects.GetEffect(itemAbilityElement, ItemEffectCategory.Damage);
                            int id = (typeof(ItemEffectType).ToString() + ability.ToString()).GetHashCode();
                            abilityIconHotkey += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + "ItemProcessor." + id + ">";
                            abilityIconHotkey += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + itemHotkeybonus.ToString() + "></f>";
                        }

                        text = text.Replace(specialCommand, abilityIconHotkey);

                        break;
                    case "<TOKEN_ITEM_ABILITY_HOTKEY_TOTAL_EFFECT>":
                        string abilityIconHotkeyTotalEffect = string.Empty;
                        // Same layout, using the player's total effect value for the item.
                        int itemHotkeyTotalEffectbonus = GameFlow.SlaveController.StatusEffectsManager.ComputeTotalEffectValue(inspectedObject.ItemDescription);
                        if (itemHotkeyTotalEffectbonus > 0)
                        {
                            Elemental itemElement = StatusEffects.GetTribeAssociatedElement(inspectedObject.ItemDescription.Tribe);
                            ItemEffectType ability = GameFlow.StatusEffects.GetEffect(itemElement, ItemEffectCategory.Damage);
                            int id = (typeof(ItemEffectType).ToString() + ability.ToString()).GetHashCode();
                            abilityIconHotkeyTotalEffect += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + "ItemProcessor." + id + ">";
                            abilityIconHotkeyTotalEffect += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + itemHotkeyTotalEffectbonus.ToString() + "></f>";
                        }

                        text = text.Replace(specialCommand, abilityIconHotkeyTotalEffect);

                        break;
                    case "<TOKEN_ITEM_WEAPON_EFFECTS>":
                        string detailEffectWeapon = string.Empty;
                        Elemental elemWeapon = StatusEffects.GetTribeAssociatedElement(inspectedObject.ItemDescription.Tribe);
                        // Shows the item's boost with the damage icon for its tribe's element. A
                        // boost of 0, or an icon index out of range, removes the section.
                        int totalAmountWeapon = ItemProcessor.ComputeItemBoost(inspectedObject.ItemDescription);
                        int effectIconIndexWeapon = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(GameFlow.StatusEffects.GetEffect(elemWeapon, ItemEffectCategory.Damage)) - 1;
                        int indexWeapon = -1;
                        if (totalAmountWeapon > 0 && effectIconIndexWeapon < GameFlow.HUDWindow.EffectIconList.Count && effectIconIndexWeapon >= 0)
                        {
                            indexWeapon = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[effectIconIndexWeapon]);
                            detailEffectWeapon += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + indexWeapon.ToString().PadLeft(2, '0') + ">";
                            detailEffectWeapon += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + totalAmountWeapon.ToString() + "></f>";
                        }

                        if (!String.IsNullOrEmpty(detailEffectWeapon))
                        {
                            text = text.Replace(specialCommand, detailEffectWeapon);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }

                        break;
                    case "<TOKEN_ITEM_ABILITY_EFFECTS>":
                        string detailAbilityEffectWeapon = string.Empty;
                        int totalAbilityAmountWeapon = ItemProcessor.ComputeItemBoost(inspectedObject.ItemDescription);
                        int hotkeyGAPWeapon = GameFlow.SlaveController.StatusEffectsManager.GetHotkeyAbilityHighestBoost();
                        // The gap is measured against the player's highest hotkey ability boost.
                        // 20 against 15 shows (+5) in positive color, and equal values show no
                        // gap.
                        int equipmentGapWeapon = totalAbilityAmountWeapon - hotkeyGAPWeapon;
                        Elemental elem2 = StatusEffects.GetTribeAssociatedElement(inspectedObject.ItemDescription.Tribe);
                        int effectIconIndex2 = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(GameFlow.StatusEffects.GetEffect(elem2, ItemEffectCategory.Damage)) - 1;
                        int indexAbility = -1;
                        if (totalAbilityAmountWeapon > 0 && effectIconIndex2 < GameFlow.HUDWindow.EffectIconList.Count && effectIconIndex2 >= 0)
                        {
                            indexAbility = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[effectIconIndex2]);
                            detailAbilityEffectWeapon += "<*FText algmt=MiddleCenter fixedX=70 fixedY=50 icon=" + indexAbility.ToString().PadLeft(2, '0') + ">";
                            detailAbilityEffectWeapon += "<f4><*FText algmt=MiddleLeft fixedY=50 text=" + totalAbilityAmountWeapon.ToString() + "></f>";
                            if (equipmentGapWeapon > 0)
                                AddColorText(ref detailAbilityEffectWeapon, "<f3><*FText algmt=MiddleCenter fixedX=MAX fixedY=50 text=(+" + equipmentGapWeapon + ")></f>", ColorTypeEnum.Positive);
                            else if (equipmentGapWeapon < 0)
                                AddColorText(ref detailAbilityEffectWeapon, "<f3><*FText algmt=MiddleCenter fixedX=MAX fixedY=50 text=(" + equipmentGapWeapon + ")></f>", ColorTypeEnum.Negative);

                        }

                        if (!String.IsNullOrEmpty(detailAbilityEffectWeapon))
                        {
                            text = text.Replace(specialCommand, detailAbilityEffectWeapon);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                        }

                        break;
                    case "<TOKEN_ITEM_ABILITY_TYPE>":
                        string abilityType = string.Empty;
                        // Ranged maps to ABILITY_TYPE[1], melee with effects to [0], and every
                        // other action type to [2].
                        if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.Ranged)
                        {
                            abilityType = ABILITY_TYPE[1];
                        }
                        else if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.MeleeWithEffects)
                        {
                            abilityType = ABILITY_TYPE[0];
                        }
                        else
                        {
                            abilityType = ABILITY_TYPE[2];
                        }

                        if (!String.IsNullOrEmpty(abilityType))
                        {
                            text = text.Replace(specialCommand, abilityType);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf("<description>"), ref text);
                        }
                        break;
                    case "<TOKEN_ITEM_ABILITY_SPEED>":
                        // Speed is always the middle entry of ABILITY_TIME.
                        string speed = ABILITY_TIME[2];

                        text = text.Replace(specialCommand, speed);

                        break;
                    case "<TOKEN_ITEM_ABILITY_RANGE>":
                        string range = string.Empty;
                        // Ranged uses entry 1, melee with effects entry 3, and every other action
                        // type entry 2.
                        if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.Ranged)
                        {
                            range = ABILITY_TIME[1];
                        }
                        else if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.MeleeWithEffects)
                        {
                            range = ABILITY_TIME[3];
                        }
                        else
                        {
                            range = ABILITY_TIME[2];
                        }

                        if (!String.IsNullOrEmpty(range))
                        {
                            text = text.Replace(specialCommand, range);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf("<description>"), ref text);
                        }

                        break;
                    case "<TOKEN_ITEM_ABILITY_COOLDOWN>":
                        string cooldown = string.Empty;
                        // Cooldown bands: under 1 gives entry 0, under 3 entry 1, under 5 entry 2,
                        // under 7 entry 3, and anything else entry 4. A cooldown of 4 picks entry
                        // 2.
                        if (inspectedObject.ItemDescription.CooldownTime < 1)
                        {
                            cooldown = ABILITY_TIME[0];
                        }
                        else if (inspectedObject.ItemDescription.CooldownTime < 3)
                        {
                            cooldown = ABILITY_TIME[1];
                        }
                        else if (inspectedObject.ItemDescription.CooldownTime < 5)
                        {
                            cooldown = ABILITY_TIME[2];
                        }
                        else if (inspectedObject.ItemDescription.CooldownTime < 7)
                        {
                            cooldown = ABILITY_TIME[3];
                        }
                        else
                        {
                            cooldown = ABILITY_TIME[4];
                        }

                        if (!String.IsNullOrEmpty(cooldown))
                        {
                            text = text.Replace(specialCommand, cooldown);
                        }
                        else
                        {
                            RemoveTaggedCommandText(text.IndexOf("<description>"), ref text);
                        }
                        break;

                        #endregion
                        #region NPC's Token
                    case "<TOKEN_NPC_NAME>":
                        string npc = inspectedObject.InspectedName;

                        text = text.Replace(specialCommand, npc);
                        break;
                    // The span from <TOKEN_NPC_QUEST_UN> to its closing tag is kept only when the
                    // NPC's status matches, with its tags removed and placeholders filled;
                    // otherwise it is removed. The closing tag is built by inserting '/' after
                    // '<'.
                    case "<TOKEN_NPC_QUEST_UN>":
                        string begintag = specialCommand;
                        string endTag = specialCommand.Insert(1, "/");
                        int startBlock = text.IndexOf(begintag);
                        int endBlock = text.IndexOf(endTag);
                        string block = text.Substring(startBlock, endBlock - startBlock + endTag.Length);

                        if (inspectedObject.InspectedObject.GetComponent<NPCController>().NpcStatus == NPCController.NPCStatus.QuestUnavailable)
                        {
                            // The icon is looked up first as the object name up to its last
                            // underscore, then two underscores, then the object id; failing that,
                            // as the base name alone. 'Vendor_2' with id 42 tries 'Vendor__42',
                            // then 'Vendor'. If neither exists, the current icon stays.
                            string goName = inspectedObject.InspectedObject.name.Substring(0, inspectedObject.InspectedObject.name.LastIndexOf("_"));
                            Texture2D icon = GameFlow.IconBankManager.GetItemIcon(goName + "__" + inspectedObject.InspectedObject.GetComponent<ObjectUniqueId>().ObjectId);
                            if (icon != null)
                            {
                                inspectedObject.InspectedIcon = icon;
                            }
                            else
                            {
                                icon = GameFlow.IconBankManager.GetItemIcon(goName);
                                if (icon != null)
                                {
                                    inspectedObject.InspectedIcon = icon;
                                }
                            }

                            // The quest-unavailable text fills only the NPC description
                            // placeholder, not <NPC_NAME>.
                            string unBuilderText = block.Replace(begintag, string.Empty).Replace(endTag, string.Empty);
                            unBuilderText = unBuilderText.Replace("<TOKEN_NPC_DESC>", inspectedObject.InspectedObject.GetComponent<NPCController>().NPCDescription);
                            text = text.Replace(block, unBuilderText);

                        }
                        else 
                        {
                            text = text.Replace(block, string.Empty);
                        }

                        break;
                    // Same handling for quest available, which also fills <NPC_NAME>.
                    case "<TOKEN_NPC_QUEST_AV>":
                        begintag = specialCommand;
                        endTag = specialCommand.Insert(1, "/");
                        startBlock = text.IndexOf(begintag);
                        endBlock = text.IndexOf(endTag);
                        block = text.Substring(startBlock, endBlock - startBlock + endTag.Length);

                        if (inspectedObject.InspectedObject.GetComponent<NPCController>().NpcStatus == NPCController.NPCStatus.QuestAvailable)
                        {
                            string goName = inspectedObject.InspectedObject.name.Substring(0, inspectedObject.InspectedObject.name.LastIndexOf("_"));
                            Texture2D icon = GameFlow.IconBankManager.GetItemIcon(goName + "__" + inspectedObject.InspectedObject.GetComponent<ObjectUniqueId>().ObjectId);
                            if (icon != null)
                            {
                                inspectedObject.InspectedIcon = icon;
                            }
                            else
                            {
                                icon = GameFlow.IconBankManager.GetItemIcon(goName);
                                if (icon != null)
                                {
                                    inspectedObject.InspectedIcon = icon;
                                }
                            }

                            string avBuilderText = block.Replace(begintag, string.Empty).Replace(endTag, string.Empty);
                            avBuilderText = avBuilderText.Replace("<NPC_NAME>", inspectedObject.InspectedName);
                            avBuilderText = avBuilderText.Replace("<TOKEN_NPC_DESC>", inspectedObject.InspectedObject.GetComponent<NPCController>().NPCDescription);
                            text = text.Replace(block, avBuilderText);
                        }
                        else
                        {
                            text = text.Replace(block, string.Empty);
                        }

                        break;
                    // Same handling for quest in progress.
                    case "<TOKEN_NPC_QUEST_IP>":
                        begintag = specialCommand;
                        endTag = specialCommand.Insert(1, "/");
                        startBlock = text.IndexOf(begintag);
                        endBlock = text.IndexOf(endTag);
                        block = text.Substring(startBlock, endBlock - startBlock + endTag.Length);

                        if (inspectedObject.InspectedObject.GetComponent<NPCController>().NpcStatus == NPCController.NPCStatus.QuestInProgress)
                        {
                            string goName = inspectedObject.InspectedObject.name.Substring(0, inspectedObject.InspectedObject.name.LastIndexOf("_"));
                            Texture2D icon = GameFlow.IconBankManager.GetItemIcon(goName + "__" + inspectedObject.InspectedObject.GetComponent<ObjectUniqueId>().ObjectId);
                            if (icon != null)
                            {
                                inspectedObject.InspectedIcon = icon;
                            }
                            else
                            {
                                icon = GameFlow.IconBankManager.GetItemIcon(goName);
                                if (icon != null)
                                {
                                    inspectedObject.InspectedIcon = icon;
                                }
                            }

                            string ipBuilderText = block.Replace(begintag, string.Empty).Replace(endTag, string.Empty);
                            ipBuilderText = ipBuilderText.Replace("<NPC_NAME>", inspectedObject.InspectedName);
                            ipBuilderText = ipBuilderText.Replace("<TOKEN_NPC_DESC>", inspectedObject.InspectedObject.GetComponent<NPCController>().NPCDescription);
                            text = text.Replace(block, ipBuilderText);
                        }

                        else
                        {
                            text = text.Replace(block, string.Empty);
                        }

                        break;
                    case "<TOKEN_NPC_QUEST_CO>":
                        begintag = specialCommand;
                        endTag = specialCommand.Insert(1, "/");
                        startBlock = text.IndexOf(begintag);
                        endBlock = text.IndexOf(endTag);
                        block = text.Substring(startBlock, endBlock - startBlock + endTag.Length);

                        if (inspectedObject.InspectedObject.GetComponent<NPCController>().NpcStatus == NPCController.NPCStatus.QuestCompleted)
                        {
                            string goName = inspectedObject.InspectedObject.name.Substring(0, inspectedObject.InspectedObject.name.LastIndexOf("_"));
                            Texture2D icon = GameFlow.IconBankManager.GetItemIcon(goName + "__" + inspectedObject.InspectedObject.GetComponent<ObjectUniqueId>().ObjectId);
                            if (icon != null)
                            {
                                inspectedObject.InspectedIcon = icon;
                            }
                            else
                            {
                                icon = GameFlow.IconBankManager.GetItemIcon(goName);
                                if (icon != null)
                                {
                                    inspectedObject.InspectedIcon = icon;
                                }
                            }

                            string coBuilderText = block.Replace(begintag, string.Empty).Replace(endTag, string.Empty);
                            string questName = string.Empty;

                            // Takes the title of the last listed quest whose validator name equals
                            // the inspected name. With no match, the title is empty.
                            foreach (QuestStatus aQuestStatus in GameFlow.QuestManager.QuestsList.Values)
                            {
                                QuestDescription aQuestData = GameFlow.QuestCatalog.GetQuestData(aQuestStatus.Id);
                                if (aQuestData.ValidatorName == inspectedObject.InspectedName)
                                {
                                    questName = aQuestData.Title;
                                }
                            }

                            coBuilderText = coBuilderText.Replace("<QUEST_NAME>", questName);
                            coBuilderText = coBuilderText.Replace("<TOKEN_NPC_DESC>", inspectedObject.InspectedObject.GetComponent<NPCController>().NPCDescription);
                            text = text.Replace(block, coBuilderText);
                        }
                        else
                        {
                            text = text.Replace(block, string.Empty);
                        }

                        break;
                    // The remaining NPC statuses use the shared helper, which also sets the icon
                    // from NPCIcon.
                    case "<TOKEN_NPC_DIALOG>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Dialog);
                        break;
                    case "<TOKEN_NPC_CONSUM>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Consumable);
                        break;
                    case "<TOKEN_NPC_CLOTH>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Cloth);
                        break;
                    case "<TOKEN_NPC_TAILOR>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Tailor);
                        break;
                    case "<TOKEN_NPC_ALCHEM>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Potions);
                        break;
                    case "<TOKEN_NPC_VIPPASS>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.TrailPass);
                        break;   
                    case "<TOKEN_NPC_FOOD>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Food);
                        break;
                    case "<TOKEN_NPC_WEAPON>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Weapons);
                        break;
                    case "<TOKEN_NPC_TRAVELER>":
                        text = AdjustNpcInspectToNPCStatus(specialCommand, ref text, ref inspectedObject, NPCController.NPCStatus.Traveler);
                        break;

                        #endregion
                        #region Popup Defines Display
                    // Status popup tokens read an effect type from the first '<EffectType>N<' in
                    // the text. For '<EffectType>12</EffectType>', the digits 12 are parsed and
                    // cast to ItemEffectType. Non-numeric content makes int.Parse throw.
                    case "<TOKEN_STATUS_BASE>":
                        string cmdStartBase = "<EffectType>";
                        int indexBase = text.IndexOf(cmdStartBase);
                        string isolatedText = text.Substring(indexBase + cmdStartBase.Length);
                        isolatedText = isolatedText.Remove(isolatedText.IndexOf("<"));
                        ItemEffectType effectType = (ItemEffectType)(int.Parse(isolatedText));
                        string bonusText = string.Empty;


                        // The character name is everything after <CharName: in the inspected name,
                        // with every '>' removed, so 'Stats<CharName:Ana>' yields 'Ana'. The name
                        // must contain <CharName:, or Substring throws.
                        string charName = inspectedObject.InspectedName.Substring(inspectedObject.InspectedName.IndexOf("<CharName:"));
                        string characterName = charName.Replace("<CharName:", string.Empty).Replace(">", string.Empty);
                        int userId = (GameFlow.RoomManager.GetUserIDFromCharacterName(characterName));

                        // -1 means no avatar in the room has that name, and the token is replaced
                        // by nothing.
                        if (userId != -1)
                        {
                            AvatarController avatar = GameFlow.RoomManager.Avatars[userId].GetComponent<AvatarController>();
                            bonusText = string.Empty;
                            int totalEffect = avatar.StatusEffectsManager.GetBaseEffectValue(effectType);
                            // Positive and negative values are wrapped in color tags. Zero is
                            // appended as a plain 0.
                            if (totalEffect > 0)
                                AddColorText(ref bonusText, totalEffect.ToString(), ColorTypeEnum.Positive);
                            else if (totalEffect < 0)
                                AddColorText(ref bonusText, totalEffect.ToString(), ColorTypeEnum.Negative);
                            else
                                bonusText += 0;
                        }

                        text = text.Replace(specialCommand, bonusText);

                        break;
                    case "<TOKEN_STATUS_ITEM_BONUS>":
                        string cmdStart1 = "<EffectType>";
                        int index1 = text.IndexOf(cmdStart1);
                        string isolatedText1 = text.Substring(index1 + cmdStart1.Length);
                        isolatedText1 = isolatedText1.Remove(isolatedText1.IndexOf("<"));
                        ItemEffectType effectType1 = (ItemEffectType)(int.Parse(isolatedText1));
                        AvatarController avatarController = GameFlow.Slave.GetComponent<AvatarController>();
                        // Uses the hotkey item with the highest boost for the effect type. The
                        // element part of its boost is subtracted unless its element is Stamina,
                        // so a boost of 30 with an element boost of 10 shows 20.
                        ItemDescription equiomentForEffectType = avatarController.StatusEffectsManager.GetHotkeyAbilityHighestBoostItem(effectType1);
                        int itembonus = 0;
                        if (equiomentForEffectType != null)
                        {
                            itembonus = ItemProcessor.ComputeItemBoost(equiomentForEffectType);
                            if (equiomentForEffectType.Elemental != Elemental.Stamina)
                            {
                                itembonus -= ItemProcessor.ComputeItemElementBoost(equiomentForEffectType);
                            }
                        }
                        string itmBonus = string.Empty;
                        if (itembonus > 0)
                            AddColorText(ref itmBonus, itembonus.ToString(), ColorTypeEnum.Positive);
                        else if (itembonus < 0)
                            AddColorText(ref itmBonus, itembonus.ToString(), ColorTypeEnum.Negative);
                        else
                            itmBonus += "0";

                        text = text.Replace(specialCommand, itmBonus);

                        break;
                    case "<TOKEN_STATUS_ITEM_ELEMENT_BONUS>":
                        string cmdStart2 = "<EffectType>";
                        int index2 = text.IndexOf(cmdStart2);
                        string isolatedText2 = text.Substring(index2 + cmdStart2.Length);
                        isolatedText2 = isolatedText2.Remove(isolatedText2.IndexOf("<"));
                        ItemEffectType effectType2 = (ItemEffectType)(int.Parse(isolatedText2));
                        AvatarController avatarController2 = GameFlow.Slave.GetComponent<AvatarController>();
                        ItemDescription equiomentForEffectType2 = avatarController2.StatusEffectsManager.GetHotkeyAbilityHighestBoostItem(effectType2);
                        int itembonus2 = 0;
                        itembonus2 = ItemProcessor.ComputeItemElementBoost(equiomentForEffectType2);

                        string itmBonus2 = string.Empty;
                        // Positive element boosts get an explicit + sign; negative ones carry
                        // their own minus sign.
                        if (itembonus2 > 0)
                            AddColorText(ref itmBonus2, "+" + itembonus2, ColorTypeEnum.Positive);
                        else if (itembonus2 < 0)
                            AddColorText(ref itmBonus2, itembonus2.ToString(), ColorTypeEnum.Negative);
                        else
                            itmBonus2 += "0";

                        text = text.Replace(specialCommand, itmBonus2);

                        break;
                    case "<TOKEN_STATUS_ITEM_DAMAGE_TYPE_ICON>":
                        string iconString = string.Empty;
                        string cmdStart3 = "<EffectType>";
                        int index3 = text.IndexOf(cmdStart3);
                        string isolatedText3 = text.Substring(index3 + cmdStart3.Length);
                        isolatedText3 = isolatedText3.Remove(isolatedText3.IndexOf("<"));
                        ItemEffectType effectType3 = (ItemEffectType)(int.Parse(isolatedText3));
                        if (effectType3 != ItemEffectType.NONE)
                        {
                            int damageIconIndex = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(effectType3) - 1;
                            int iconIndex = -1;
                            // NONE shows no icon. The icon index, converted to start from zero,
                            // must be above 0 and inside EffectIconList.
                            if (damageIconIndex < GameFlow.HUDWindow.EffectIconList.Count && damageIconIndex > 0)
                            {
                                iconIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.EffectIconList[damageIconIndex]);
                                iconIndex += 1;
                                iconString = "<icon index = " + iconIndex.ToString().PadLeft(2, '0') + " size = 030X030>";
                            }
                        }

                        text = text.Replace(specialCommand, iconString);

                        break;
                    // Shows the badge bonus as a truncated percentage of the player's ability
                    // power: 15 over 60 gives 25. A name marked <WithoutProgression> removes the
                    // line instead.
                    case "<TOKEN_STATUS_SPECIALIZE_BONUS_RATIO>":
                        cmdStart1 = "<EffectType>";
                        index1 = text.IndexOf(cmdStart1);
                        isolatedText1 = text.Substring(index1 + cmdStart1.Length);
                        isolatedText1 = isolatedText1.Remove(isolatedText1.IndexOf("<"));
                        effectType1 = (ItemEffectType)(int.Parse(isolatedText1));
                        int specialisationratio = 0;
                        if (!inspectedObject.InspectedName.Contains("<WithoutProgression>"))
                        {
                            CharacterData player = GameGlobals.CharacterInfos.PlayerInfos.Character;
                            avatarController = GameFlow.Slave.GetComponent<AvatarController>();
                            equiomentForEffectType = avatarController.StatusEffectsManager.GetHotkeyAbilityHighestBoostItem(effectType1);
                            int specialisationBonus = 0;
                            if (equiomentForEffectType != null)
                            {
                                specialisationBonus = avatarController.StatusEffectsManager.GetBadgeBonus(equiomentForEffectType);
                            }
                            specialisationratio = (int)(((float)specialisationBonus / player.AbilityPower) * 100);

                            text = text.Replace(specialCommand, specialisationratio.ToString());
                        }
                        else
                        {
                            RemoveLineWithSpecialCommand(ref text, specialCommand);
                        }
                        break;
                    case "<TOKEN_STATUS_SPECIALIZE_BONUS>":
                        cmdStart1 = "<EffectType>";
                        index1 = text.IndexOf(cmdStart1);
                        isolatedText1 = text.Substring(index1 + cmdStart1.Length);
                        isolatedText1 = isolatedText1.Remove(isolatedText1.IndexOf("<"));
                        effectType1 = (ItemEffectType)(int.Parse(isolatedText1));

                        string specializeBonusText = string.Empty;
                        if (!inspectedObject.InspectedName.Contains("<WithoutProgression>"))
                        {
                            avatarController = GameFlow.Slave.GetComponent<AvatarController>();
                            // Here the badge bonus is looked up by effect type, not through the
                            // highest-boost item as in the ratio case.
                            int specialisationBonus = avatarController.StatusEffectsManager.GetBadgeBonus(effectType1);
                            if (specialisationBonus > 0)
                                AddColorText(ref specializeBonusText, "+" + specialisationBonus, ColorTypeEnum.Positive);
                            else if (specialisationBonus < 0)
                                AddColorText(ref specializeBonusText, specialisationBonus.ToString(), ColorTypeEnum.Negative);
                            else
                                specializeBonusText = "0";

                            text = text.Replace(specialCommand, specializeBonusText);
                        }
                        else
                        {
                            RemoveLineWithSpecialCommand(ref text, specialCommand);
                        }
                        break;
                    case "<TOKEN_STATUS_SPECIALIZE_BONUS_ITEM>":
                        cmdStart1 = "<EffectType>";
                        index1 = text.IndexOf(cmdStart1);
                        isolatedText1 = text.Substring(index1 + cmdStart1.Length);
                        isolatedText1 = isolatedText1.Remove(isolatedText1.IndexOf("<"));
                        effectType1 = (ItemEffectType)(int.Parse(isolatedText1));

                        // Shows the name of the highest-boost item when its badge bonus plus item
                        // boost is above 0. Otherwise, the first <br>-separated line holding the
                        // token is removed together with its trailing <br>.
                        avatarController = GameFlow.Slave.GetComponent<AvatarController>();
                        if(!inspectedObject.InspectedName.Contains("<WithoutProgression>"))
                        {
                            equiomentForEffectType = avatarController.StatusEffectsManager.GetHotkeyAbilityHighestBoostItem(effectType1);
                            int specialisationBonus = 0;
                            if (equiomentForEffectType != null)
                            {
                                specialisationBonus = avatarController.StatusEffectsManager.GetBadgeBonus(equiomentForEffectType);
                                specialisationBonus += ItemProcessor.ComputeItemBoost(equiomentForEffectType);
                            }

                            if (equiomentForEffectType != null && specialisationBonus > 0)
                            {
                                string equipmentText = equiomentForEffectType.ItemName;
                                text = text.Replace(specialCommand, equipmentText);
                            }
                            else
                            {
                                string[] lines = text.Split(new[] { NEW_LINE_SEPERATOR }, StringSplitOptions.None);
                                int lineIndex = -1;
                                for (int i = 0; i < lines.Length; ++i)
                                {
                                    if (lines[i].Contains(specialCommand))
                                    {
                                        lineIndex = i;
                                        break;
                                    }
                                }
                                if (lineIndex != -1)
                                {
                                    text = text.Replace(lines[lineIndex] + NEW_LINE_SEPERATOR, string.Empty);
                                }
                            }
                        }
                        else
                        {
                            RemoveLineWithSpecialCommand(ref text, specialCommand);
                        }

                        break;

                    case "<TOKEN_STATUS_EQUIPMENT_BONUS>":
                        string cmdStart4 = "<EffectType>";
                        int index4 = text.IndexOf(cmdStart4);
                        string isolatedText4 = text.Substring(index4 + cmdStart4.Length);
                        isolatedText4 = isolatedText4.Remove(isolatedText4.IndexOf("<"));
                        ItemEffectType effectType4 = (ItemEffectType)(int.Parse(isolatedText4));
                        string equipmentBonus = string.Empty;
                        string charName4 = inspectedObject.InspectedName.Substring(inspectedObject.InspectedName.IndexOf("<CharName:"));
                        string characterName4 = charName4.Replace("<CharName:", string.Empty).Replace(">", string.Empty);
                        int userId4 = (GameFlow.RoomManager.GetUserIDFromCharacterName(characterName4));

                        if (userId4 != -1)
                        {
                            AvatarController avatar = GameFlow.RoomManager.Avatars[userId4].GetComponent<AvatarController>();
                            // The named avatar's equipment-only boost, signed and colored; 0 shows
                            // as a plain 0.
                            int equipment = avatar.StatusEffectsManager.ComputeEquimentBoost(effectType4);

                            equipmentBonus = string.Empty;
                            if (equipment > 0)
                                AddColorText(ref equipmentBonus, "+" + equipment, ColorTypeEnum.Positive);
                            else if (equipment < 0)
                                AddColorText(ref equipmentBonus, equipment.ToString(), ColorTypeEnum.Negative);
                            else
                                equipmentBonus = "0";
                        }

                        text = text.Replace(specialCommand, equipmentBonus);

                        break;

                    case "<TOKEN_STATUS_BOOST_BONUS>":
                        string cmdStart5 = "<EffectType>";
                        int index5 = text.IndexOf(cmdStart5);
                        string isolatedText5 = text.Substring(index5 + cmdStart5.Length);
                        isolatedText5 = isolatedText5.Remove(isolatedText5.IndexOf("<"));
                        ItemEffectType effectType5 = (ItemEffectType)(int.Parse(isolatedText5));
                        string boostBonus = string.Empty;
                        string charName5 = inspectedObject.InspectedName.Substring(inspectedObject.InspectedName.IndexOf("<CharName:"));
                        string characterName5 = charName5.Replace("<CharName:", string.Empty).Replace(">", string.Empty);
                        int userId5 = (GameFlow.RoomManager.GetUserIDFromCharacterName(characterName5));

                        if (userId5 != -1)
                        {
                            AvatarController avatar = GameFlow.RoomManager.Avatars[userId5].GetComponent<AvatarController>();
                            // The named avatar's current effect value, signed and colored; 0 shows
                            // as a plain 0.
                            int boost = avatar.StatusEffectsManager.GetEffectValue(effectType5);
                            if (boost > 0)
                                AddColorText(ref boostBonus, "+" + boost, ColorTypeEnum.Positive);
                            else if (boost < 0)
                                AddColorText(ref boostBonus, boost.ToString(), ColorTypeEnum.Negative);
                            else
                                boostBonus += "0";
                        }

                        text = text.Replace(specialCommand, boostBonus);

                        break;
                    case "<TOKEN_STATUS_TOTAL_VALUE>":
                        string cmdStartTotalValue = "<EffectType>";
                        string endCmdStartTotalValue = cmdStartTotalValue.Insert(1, "/");
                        int indexTotalValue = text.IndexOf(cmdStartTotalValue);
                        string isolatedTextTotalValue = text.Substring(indexTotalValue + cmdStartTotalValue.Length);
                        isolatedTextTotalValue = isolatedTextTotalValue.Remove(isolatedTextTotalValue.IndexOf("<"));
                        ItemEffectType effectTypetotalValue = (ItemEffectType)(int.Parse(isolatedTextTotalValue));
                        string charNameTotalValue = inspectedObject.InspectedName.Substring(inspectedObject.InspectedName.IndexOf("<CharName:"));
                        string characterNamTotalValue = charNameTotalValue.Replace("<CharName:", string.Empty).Replace(">", string.Empty);
                        int totalValue = 0;
                        int userIdTotalValue = GameFlow.RoomManager.GetUserIDFromCharacterName(characterNamTotalValue);
                        if (userIdTotalValue != -1)
                        {
                            AvatarController avatar = GameFlow.RoomManager.Avatars[userIdTotalValue].GetComponent<AvatarController>();
                            ItemDescription totalValueItem = avatar.StatusEffectsManager.GetHotkeyAbilityHighestBoostItem(effectTypetotalValue);

                            EffectDefines.EffectInfos effectInfo = StatusEffects.GetEffectInfos(effectTypetotalValue);
                            // Buff effects are totalled without an item. Other effects are
                            // totalled with the avatar's highest-boost hotkey item for that type.
                            if (effectInfo.ItemEffectCategory == ItemEffectCategory.Buff) //Buff as always null
                            {
                                totalValueItem = null;
                            }

                            totalValue = avatar.StatusEffectsManager.ComputeTotalEffectValue(effectTypetotalValue, totalValueItem, null);
                        }

                        text = text.Replace(specialCommand, totalValue.ToString());

                        // Removes the <EffectType>N</EffectType> marker using the index found
                        // before the token was replaced. That index is still correct only when the
                        // token comes after the marker.
                        string totalValueStringToRemove = text.Substring(indexTotalValue, cmdStartTotalValue.Length + isolatedTextTotalValue.Length + endCmdStartTotalValue.Length);
                        text = text.Replace(totalValueStringToRemove, string.Empty);
                        break;
                        #endregion
                        #region ZenveLin presentation Token
                    case "<TOKEN_ZENVELIN_ICON>":
                        // Currency[1] is the icon for this balance. The icon tag index is the
                        // registered index plus 1.
                        int iconIndex1 = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.Currency[1]) + 1;
                        string iconString1 = "<icon index = " + iconIndex1.ToString().PadLeft(2, '0') + " size = 032X032>";
                        text = text.Replace(specialCommand, iconString1);
                        break;
                    case "<TOKEN_ZENVELIN_BALANCE>":
                        string zenveLinNumber = GameFlow.GetFormattedCount(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);
                        text = text.Replace(specialCommand, zenveLinNumber);
                        break;
                        #endregion
                    default:
                        break;
                }
            }
        }

        // Styles are expanded after all tokens, so they also apply to text that tokens inserted.
        text = HandleTextStyle(text);

        // Center word HACK
        if (text.Contains("<center>"))
        {
            text = text.Replace("<center>", "<a:c>");
            text = text.Replace("</center>", "</a>");
        }

        // The name is everything before the first |NAME|. Processing must leave the separator in
        // place, or IndexOf returns -1 and Substring throws.
        inspectedObject.InspectedName = text.Substring(0, text.IndexOf(NAME_SEPERATOR));
        // Replace removes every copy of the name plus separator, which is normally just the
        // prefix.
        inspectedObject.Description  = text.Replace(inspectedObject.InspectedName + NAME_SEPERATOR, string.Empty);

        // The name then loses any <SPECIAL_ABILITY> block. That block is only meant for the pet and
        // item ability tokens.
        GetTextFromTag(ref inspectedObject.InspectedName, "<SPECIAL_ABILITY>", true);
        // Final cleanup of section markers and empty sections, applied to the description only.
        RemoveUnusedTags(ref inspectedObject.Description);
    }

    /// <summary>
    /// Splits on both &lt;br&gt; and &lt;line&gt;, and removes each piece that contains the command
    /// together with the &lt;br&gt; after it. A piece followed by &lt;line&gt;, or one that ends
    /// the text, has no such &lt;br&gt;, so it stays.
    /// </summary>
    private void RemoveLineWithSpecialCommand(ref string text, string specialCommand)
    {
        string[] lines = text.Split(new string[] { NEW_LINE_SEPERATOR, LINE_SEPERATOR }, StringSplitOptions.None);
        for (int i = 0; i < lines.Length; ++i)
        {
            if (lines[i].Contains(specialCommand))
            {
                text = text.Replace(lines[i] + NEW_LINE_SEPERATOR, string.Empty);
            }
        }
    }

    /// <summary>
    /// Process the token. If the text is empty at the end, we remove the entire InspectSection
    /// </summary>
    /// <param name="inspectedObject">InspectedObject where the token is placed</param>
    /// <param name="text">Text to process</param>
    /// <param name="specialCommand">Command ID who can be processed</param>
    /// <returns>Return the processed text</returns>
    private string ProcessTokens(InspectorDefines.InspectedObjectInfos inspectedObject, string text, string specialCommand)
    {
        // Strips the leading '<' and the trailing '>' (after the first removal, the '>' sits at
        // the original Length - 2) and splits on '_'. This gives *TOKEN, the processor prefix, the
        // method element, and any further elements such as TAG.
        List<string> commandElements = new List<string>();
        commandElements.AddRange(specialCommand.Remove(0, 1).Remove(specialCommand.Length - 2, 1).Split('_'));

        if (commandElements[0] == "*TOKEN" && commandElements.Count > 2)
        {
            commandElements.RemoveAt(0); // on enlève "*TOKEN"
            // Looks up '<prefix>Processor' by simple name, ignoring case, and returns null rather
            // than throwing. Without an assembly-qualified name, only the calling assembly and the
            // core library are searched.
            Type targetType = Type.GetType(commandElements[0] + "Processor", false, true);
            if (targetType != null)
            {
                // GetInstance must be public, static and parameterless, since it is invoked with
                // no target and no arguments.
                MethodInfo targetGetProcessor = targetType.GetMethod("GetInstance");
                if (targetGetProcessor != null)
                {
                    object targetProcessor = targetGetProcessor.Invoke(null, null);
                    if (targetProcessor != null)
                    {
                        // ProcessTokens is called on the returned instance with the method element
                        // and the inspected object, and must return a string.
                        MethodInfo method = targetType.GetMethod("ProcessTokens");
                        if (method != null)
                        {
                            commandElements.RemoveAt(0); // on enlève le premier élément, c'est l'assembly.
                            string processedText = (string)method.Invoke(targetProcessor, new object[] { commandElements[0], inspectedObject });
                            // A non-empty result replaces every copy of the command. An empty
                            // result removes the enclosing section when the command includes a TAG
                            // element, and otherwise removes just the command.
                            if (!string.IsNullOrEmpty(processedText))
                                text = text.Replace(specialCommand, processedText);
                            else if (commandElements.Contains("TAG"))
                                RemoveTaggedCommandText(text.IndexOf(specialCommand), ref text);
                            else
                                text = text.Replace(specialCommand, string.Empty);
                        }
                    }
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Method to adjust the Npc description and icon
    /// </summary>
    private string AdjustNpcInspectToNPCStatus(string specialCommand, ref string text, ref InspectorDefines.InspectedObjectInfos inspectedObject, NPCController.NPCStatus requestedStatus)
    {
        // The closing tag is the command with '/' after '<'. Both tags must be present, with the
        // closing one after the opening one, or Substring throws.
        string builtText = text;
        string beginTag = specialCommand;
        string endTag = specialCommand.Insert(1, "/");
        int beginBlock = text.IndexOf(beginTag);
        int endBlock = text.IndexOf(endTag);
        string block = text.Substring(beginBlock, endBlock - beginBlock + endTag.Length);

        // On a status match, the icon comes from NPCIcon by status value, and the block's inner
        // text is kept with <NPC_NAME> filled in; otherwise the block is removed. The ref text is
        // not changed; the result is returned instead.
        if (inspectedObject.InspectedObject.GetComponent<NPCController>().NpcStatus == requestedStatus)
        {
            inspectedObject.InspectedIcon = NPCIcon[(int)inspectedObject.InspectedObject.GetComponent<NPCController>().NpcStatus];

            string dialogBuilderText = block.Replace(beginTag, string.Empty).Replace(endTag, string.Empty);
            dialogBuilderText = dialogBuilderText.Replace("<NPC_NAME>", inspectedObject.InspectedName);
            builtText = text.Replace(block, dialogBuilderText);
        }
        else
        {
            builtText = text.Replace(block, string.Empty);
        }
        return builtText;
    }

    /// <summary>
    /// Processes the Tag corresponding to each TextStyle that possess one, Exemple : '<ResistanceText></ResistanceText>'
    /// </summary>
    /// <param name="text">Text to be parsed for tags</param>
    /// <returns>Return the string with all TextStyle tag processed</returns>
    public string HandleTextStyle(string text)
    {
        // Each style key is a full tag such as <Name>, and its closing form inserts '/' after the
        // first character. Styles are applied in dictionary order, and only when the opening tag
        // appears in the text.
        foreach (KeyValuePair<string, TextStyle> textStyle in _textStyle)
        {
            if (text.Contains(textStyle.Key))
            {
                text = text.Replace(textStyle.Key, _textStyle[textStyle.Key].GetStartTokens());

                string endText = textStyle.Key.Insert(1, "/");

                text = text.Replace(endText, _textStyle[textStyle.Key].GetEndTokens());
            }
        }
        return text;
    }

    private string ApplyTemplate(string text, ref InspectorDefines.InspectedObjectInfos inspectedObject)
    {
        // Defaults used for the inspector frame when no item sets them: the Cyclop tribe and the
        // normal frame.
        TribeType textTribe = TribeType.Cyclop;
        InspectorDefines.InspectorFrameType inspFrameType = InspectorDefines.InspectorFrameType.Normal;

        // if inspected object is inventory...
        if ((inspectedObject.Type == InspectorDefines.InspectedObjectType.InventoryItem || inspectedObject.Type == InspectorDefines.InspectedObjectType.HotkeyItem) &&
            inspectedObject.ItemDescription != null)
        {
            // Inventory and hotkey items pick a template from their filter category and action
            // type. Later checks for the special item id, packs, loot, recipes and ingredients can
            // override that first choice.
            textTribe = inspectedObject.ItemDescription.Tribe;

            // filled head
            if (inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Head ||
                inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Face || inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Body)
            {
                // template wearable
                text = "<TEMPLATE_ITEM_WEARABLE>";
            }
                // if activable
            else if (inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Activable)
            {
                // Throwable and late-placed activables use the consumable weapon template; other
                // activables use the plain consumable one.
                if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.Throwable ||
                    inspectedObject.ItemDescription.ItemActionType == ItemActionType.PlonggableLate)
                {
                    text = "<TEMPLATE_ITEM_CONSUMMABLE_WEAPON>";
                }
                else
                {
                    text = "<TEMPLATE_ITEM_CONSUMMABLE>";
                }
            }
            else if (inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Pets)
            {
                if (inspectedObject.ItemDescription.CategoryId == ItemCategory.ItemCategory_Pet)
                {
                    if (inspectedObject.Type == InspectorDefines.InspectedObjectType.HotkeyItem)
                    {
                        text = "<TEMPLATE_ITEM_PETS_HOTKEY>";
                    }
                    else
                    {
                        text = "<TEMPLATE_ITEM_PETS>";
                    }
                }
                else
                {
                    text = "<TEMPLATE_ITEM_CONSUMMABLE>";
                }
            }
                // if ability
            else if (inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Ability)
            {
                // For ranged, melee and tile-placed abilities, hotkey inspection wins first, then
                // tile placement gives the damage zone template, and otherwise the ability
                // template applies.
                if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.Ranged ||
                    inspectedObject.ItemDescription.ItemActionType == ItemActionType.MeleeNoEffect ||
                    inspectedObject.ItemDescription.ItemActionType == ItemActionType.MeleeWithEffects ||
                    inspectedObject.ItemDescription.ItemActionType == ItemActionType.PlonggableTile)
                {
                    // if hotkey ability^
                    if (inspectedObject.Type == InspectorDefines.InspectedObjectType.HotkeyItem)
                    {
                        text = "<TEMPLATE_ITEM_HOTKEY>";
                    }
                    else if (inspectedObject.ItemDescription.ItemActionType == ItemActionType.PlonggableTile)
                    {
                        text = "<TEMPLATE_ITEM_DAMAGEZONE>";
                    }
                    else
                    {
                        text = "<TEMPLATE_ITEM_ABILITY>";
                    }
                }
                    // otherwise just consumable baby
                else
                {
                    text = "<TEMPLATE_ITEM_CONSUMMABLE>";
                }
            }

            // The item with this id uses its own description text as the template text.
            if (inspectedObject.ItemDescription.ItemId == 73661808)
            {
                text = inspectedObject.ItemDescription.DescriptionText;
            }
            // si c'est un pack de costume
            else if (inspectedObject.ItemDescription.SubCategoryId == ItemSubCategory.CostumePack ||
                inspectedObject.ItemDescription.SubCategoryId == ItemSubCategory.KeyPack ||
                    // si c'est un loot box
                inspectedObject.ItemDescription.SubCategoryId == ItemSubCategory.Loot)
            {
                if (inspectedObject.ItemDescription.SubCategoryId == ItemSubCategory.CostumePack)
                {
                    List<int> ids = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(inspectedObject.ItemDescription.ItemId);
                    if (ids.Count > 0)
                    {
                        // A costume pack is classified by the majority category of its contents,
                        // as computed by GetItemFilterCategoryPackType.
                        ItemFilterCategory packType = GetItemFilterCategoryPackType(ids);
                        if (packType == ItemFilterCategory.Mask || packType == ItemFilterCategory.Head || packType == ItemFilterCategory.Face || packType == ItemFilterCategory.Body)
                        {
                            text = "<TEMPLATE_ITEM_COSTUMEPACK>";
                        }
                        else if (packType == ItemFilterCategory.Key)
                        {
                            text = "<TEMPLATE_ITEM_KEY_PACK>";
                        }
                            // "<TEMPLATE_ITEM_MIXPACK>"
                        else
                        {
                            // Mixed pack: if every item shares the first item's prefab, the pack
                            // is shown as that consumable. Otherwise it falls back to the costume
                            // pack template.
                            ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(ids[0]);
                            bool Pack = true;
                            string prefabItem = item.PrefabName;
                            foreach (int i in ids)
                            {
                                ItemDescription packItem = GameGlobals.ItemHandler.GetItemFromId(i);
                                if (prefabItem != packItem.PrefabName)
                                {
                                    Pack = false;
                                    break;
                                }
                            }
                            if (Pack)
                            {
                                if (item.ItemActionType == ItemActionType.Throwable ||
                                item.ItemActionType == ItemActionType.PlonggableLate)
                                {
                                    text = "<TEMPLATE_ITEM_CONSUMMABLE_WEAPON>";
                                }
                                else
                                {
                                    text = "<TEMPLATE_ITEM_CONSUMMABLE>";
                                }

                                // Unless the pack is discounted, its ItemDescription is swapped
                                // for the contained item, so later tokens describe that item. A
                                // discounted pack keeps its own description.
                                if (!inspectedObject.ItemDescription.isDiscounted())
                                    inspectedObject.ItemDescription = item;
                            }
                            else
                            {
                                text = "<TEMPLATE_ITEM_COSTUMEPACK>";
                            }
                        }
                    }
                }
                if (inspectedObject.ItemDescription.SubCategoryId == ItemSubCategory.Loot)
                {
                    // A loot box with exactly one possible item is shown as that item, and
                    // ItemDescription is replaced by it unconditionally.
                    List<int> ids = GameFlow.VendorCatalogsXML.GetLootableItemsID(inspectedObject.ItemDescription.LootId);
                    if (ids.Count == 1)
                    {
                        ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(ids[0]);
                        if (item != null)
                        {
                            if (item.ItemActionType == ItemActionType.Throwable ||
                            item.ItemActionType == ItemActionType.PlonggableLate)
                            {
                                text = "<TEMPLATE_ITEM_CONSUMMABLE_WEAPON>";
                            }
                            else
                            {
                                text = "<TEMPLATE_ITEM_CONSUMMABLE>";
                            }

                            inspectedObject.ItemDescription = item;
                        }
                    }
                }
            }

            // if item is a recipe scroll...
            if (inspectedObject.ItemDescription.CategoryId == ItemCategory.ItemCategory_Recipe)
            {
                // Checked after the pack rules, so any recipe gets the recipe template.
                text = "<TEMPLATE_ITEM_RECIPE>";
            }

            // if item is an ingredient...
            if (inspectedObject.ItemDescription.CategoryId == ItemCategory.Ingredient &&
                inspectedObject.ItemDescription.InventoryCategoryID == ItemFilterCategory.Tool)
            {
                // Ingredients with the tool filter get the ingredient template, which
                // PreProcessText uses for its empty-description fallback.
                text = "<TEMPLATE_ITEM_INGREDIENTS>";
            }
        }
            // query the GO if needed...
        else if (inspectedObject.Type == InspectorDefines.InspectedObjectType.InGameObject && inspectedObject.InspectedObject != null)
        {
            // if it's an enemy then...
            if (inspectedObject.InspectedObject.GetComponent<EnemyController>() != null)
            {
                EnemyController enemy = inspectedObject.InspectedObject.GetComponent<EnemyController>();

                // create the namefront and namepast
                string nameFront = string.Empty;
                string namePast = string.Empty;

                // The player's level compared with the enemy's picks a difficulty tag around the
                // name. With player level 10: enemy 17 gives hard2, 14 gives hard1, 10 gives
                // medium, 7 gives easy1, 5 gives easy2, and 3 or below gives no tag.
                if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel < enemy.Level - 6)
                    nameFront = "<hard2>";
                else if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel < enemy.Level - 3)
                    nameFront = "<hard1>";
                else if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel > enemy.Level + 6)
                    nameFront = string.Empty;
                else if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel > enemy.Level + 4)
                    nameFront = "<easy2>";
                else if (GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel > enemy.Level + 2)
                    nameFront = "<easy1>";
                else
                    nameFront = "<medium>";

                // if there is a namefront...
                if (!string.IsNullOrEmpty(nameFront))
                {
                    // create name past
                    namePast = nameFront.Replace("<", "</");

                    // bookend the name with them...
                    inspectedObject.InspectedName = inspectedObject.InspectedName.Insert(0, nameFront);
                    // The closing tag is the opening one with '<' replaced by '</', for example
                    // </hard2>. HandleTextStyle expands the pair if a style with that name is
                    // registered.
                    inspectedObject.InspectedName += namePast;
                }

                // template enemy
                text = "<TEMPLATE_GENERIC_ENEMY>";
            }

            // if its a portal then...
            if (inspectedObject.InspectedObject.GetComponent<PortalController>() != null)
            {
                // dest name^^
                PortalInfos po = inspectedObject.InspectedObject.GetComponent<PortalController>().PortalInfos;

                // The destination level sets the tribe icon and the template. A matching
                // LevelIconException replaces the icon, and only the first match counts.
                if (po != null)
                {
                    string targetLevel = GameFlow.WorldGraph.GetDestinationLevelName(po.LevelID, po.GoID);
                    WorldGraphDefines.LevelInfo prefabInfo = GameFlow.WorldGraph.GetInfoLevel(targetLevel);
                    inspectedObject.InspectedIcon = GameFlow.HUDWindow.TribeIcon[(int)prefabInfo.Tribe];

                    foreach (LevelIconException levelIconException in LevelIconExceptionRules)
                    {
                        if (targetLevel.ToLower() == levelIconException.levelName.ToLower())
                        {
                            if(levelIconException.eventID == -1 || levelIconException.eventID == GameFlow.EventPrefabsXML.ActiveEventID)
                            {
                                inspectedObject.InspectedIcon = levelIconException.iconImage;
                                break;
                            }
                        }
                    }

                    // The name shown for the portal is its destination.
                    inspectedObject.InspectedName = po.Destination;

                    text = "<TEMPLATE_GENERIC_PORTAL>";
                    // Distance mini-games are checked before other mini-games. Plain destinations
                    // keep the generic portal template.
                    if (prefabInfo.IsMonkeyBlast())
                        text = "<TEMPLATE_MINIGAME_DISTANCE_PORTAL>";
                    else if (prefabInfo.IsAMiniGame())
                        text = "<TEMPLATE_MINIGAME_PORTAL>";
                }
            }

            //If it's an NPC
            if (inspectedObject.InspectedObject.GetComponent<NPCController>() != null)
            {
                // NPCs are checked last among scene objects, so an object with an NPC controller
                // gets the NPC template, its NPC name and a cleared icon, even if an earlier check
                // matched.
                NPCController npc = inspectedObject.InspectedObject.GetComponent<NPCController>();
                inspectedObject.InspectedName = npc.NpcName;
                inspectedObject.InspectedIcon = null;
                text = "<TEMPLATE_GENERIC_NPC>";
            }
        }
        else if (inspectedObject.Description != null && inspectedObject.Description.Contains("<TEMPLATE_"))
        {
            // Other inspections can name a template inside their description. The key moves from
            // the description into the returned text, and the rest of the description is kept for
            // <description>.
            string template = GetTemplate(inspectedObject.Description);
            inspectedObject.Description = inspectedObject.Description.Replace(template, string.Empty);
            text = template;
        }

        // handles daily item special cases...
        if (inspectedObject.InspectedName == "<DailyItem>")
        {
            BaseChestController chest = inspectedObject.InspectedObject.GetComponent<BaseChestController>();
            if (chest != null)
            {
                // Daily item chests take their name and description from the prefab named by the
                // object name without its last '_' suffix, or 'None' for both when no such prefab
                // exists. The object name must contain '_'.
                string objectName = chest.gameObject.name.Remove(chest.gameObject.name.LastIndexOf("_"));

                PrefabXML.PrefabDescription prefab = GameFlow.PrefabXML.GetPrefabDescription(objectName);

                if (prefab == null)
                {
                    inspectedObject.InspectedName = "None";
                    inspectedObject.Description = "None";
                }
                else
                {
                    inspectedObject.InspectedName = prefab.InGameName;
                    inspectedObject.Description = prefab.InGameDescription;
                }

                // if the chest is just closed open but its rythm is restmode .... replace description with rest mode stuff...
                if (chest.State == CollectibleController.CollectibleState.Collected)
                {
                    if (chest.ReactivationMode == BaseChestController.DailyMode.RestMode)
                    {
                        // Remaining seconds until reactivation, formatted by Time and inserted in
                        // green into the localized chest-time text at <time>.
                        TimeSpan time = TimeSpan.FromSeconds((double)(chest.ReactivationTime - Clock.time));
                        string timetext = Time(time);

                        string replace = CHEST_TIME.Replace("<time>", "<color = 88ff88>" + timetext + "</color>");

                        inspectedObject.Description = replace;
                    }
                    else if (chest.ReactivationMode == BaseChestController.DailyMode.CalendarMode)
                    {
                        inspectedObject.Description = CHEST_COMBEBACK;
                    }
                }

                // The description itself, possibly replaced above, becomes the text, so no
                // template key is applied.
                text = inspectedObject.Description;
            }
        }

        if (inspectedObject.IsPremiumInspect)
        {
            inspFrameType = InspectorDefines.InspectorFrameType.Premium;
        }

        // A premium inspection, or a premium or member-only portal, selects the premium frame. The
        // frame is applied to the inspector along with the tribe and the special edition type.
        PortalInfos portalInfos = GetPortalInfos(inspectedObject.InspectedObject);
        if (portalInfos != null)
        {
            if (portalInfos.IsPremium || portalInfos.IsMemberOnly)
            {
                inspFrameType = InspectorDefines.InspectorFrameType.Premium;
            }
        }
        GameFlow.HUDWindow.Inspector.ChangeInspectorFrameType(inspFrameType, textTribe, inspectedObject.specialEditionType);

        return text;
    }

    string GetTemplate(string text)
    {
        // Returns the first <TEMPLATE_...> command including its brackets:
        // 'x<TEMPLATE_GENERIC_NPC>y' gives <TEMPLATE_GENERIC_NPC>. Returns empty when there is
        // none or it is not closed.
        string template = string.Empty;
        int templateBegin = text.IndexOf("<TEMPLATE_");

        if (templateBegin != -1)
        {
            int templateEnd = text.IndexOf(">", templateBegin);

            if (templateEnd != -1)
            {
                templateEnd += 1;

                template = text.Substring(templateBegin, templateEnd - templateBegin);
            }
        }

        return template;
    }


    /// <summary>
    /// Localized templates keyed with brackets, filled by GetTemplates.
    /// </summary>
    Dictionary<string, string> _templates = new Dictionary<string, string>();
    /// <summary>
    /// Styles keyed by Name, filled in Awake.
    /// </summary>
    Dictionary<string, TextStyle> _textStyle = new Dictionary<string, TextStyle>();
    /// <summary>
    /// Commands collected by PreProcessText. The list is cleared at the start of each call, so it
    /// is scratch state shared between calls.
    /// </summary>
    List<string> _specialCommands = new List<string>();

    public TextStyle GetTextStyle(string textStyleKey)
    {
        // Returns null for an unknown key.
        return _textStyle.ContainsKey(textStyleKey) ? _textStyle[textStyleKey] : null;
    }
	
	/// <summary>
	/// Method to manage portal informations
	/// </summary>
	public PortalInfos GetPortalInfos(GameObject aGameObject)
	{
		// Null when the object has no PortalInfoProvider. The object itself must not be null.
		PortalInfos GoInfos = null;
		
		PortalInfoProvider aPortalInfoprovider = aGameObject.GetComponent<PortalInfoProvider>();
		if (aPortalInfoprovider != null)
		{
			GoInfos = aPortalInfoprovider.PortalInfos;
		}
		
		return GoInfos;
	}
	
    /// <summary>
    /// Method to manage best time records
    /// </summary>
    public float GetBestTimeRecord(GameObject aGameObject)
    {
        // -1 marks no record. Callers treat only values above 0 as a best time.
        float tmpBestTime = -1.0f;

        PortalInfoProvider aPortalInfoprovider = aGameObject.GetComponent<PortalInfoProvider>();
        if (aPortalInfoprovider != null)
        {
            tmpBestTime = aPortalInfoprovider.BestTime;
        }
        return tmpBestTime;
    }

    #region Conven functions
    static int sortEffectType(ItemEffect effect1, ItemEffect effect2)
    {
        // Comparison for sorting effects by ascending TypeId.
        return effect1.TypeId.CompareTo(effect2.TypeId);
    }

    private string GetSlotSubcategoryLocalization(ItemSubCategory itemSubCategory)
    {
        // The subcategory's enum name, upper-cased with the invariant culture, is the localization
        // key. The localized text comes back in the same variable.
        string key = itemSubCategory.ToString().ToUpperInvariant();
        GameGlobals.LocalizationHandler.GetUIText(key, out key);
        return key;
    }
	
	public string GetLevelRangeText(string textBeforeRange, int level, bool addColor)
	{
		int playerLevel = GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel;
		
		// The range is the level plus or minus 2, clamped to 1-65: level 3 gives 1-5, level 2
		// gives 1-4, and level 64 gives 62-65. The range is appended to the given text, which is
		// wrapped in positive color when addColor is set and the player's level is at least the
		// minimum.
		int min = Math.Max(1, level - 2);
		int max = Math.Min(65, level + 2);
		
		textBeforeRange = textBeforeRange + min + "-" + max;
		string resultString = string.Empty;
		if(addColor && playerLevel >= min)
		{
			AddColorText(ref resultString, textBeforeRange, ColorTypeEnum.Positive);
		}
		else
		{
			resultString = textBeforeRange;
		}
		return resultString;
	}
	
	/// <summary>
	/// Appends to resultString rather than replacing it. A colorType outside the two cases appends
	/// the text with empty tags, so it is added unwrapped.
	/// </summary>
	public void AddColorText(ref string resultString, string textBetweenColorText, ColorTypeEnum colorType)
	{
		string Begintag = string.Empty;
		string endTag = string.Empty;
		switch(colorType)
		{
		case ColorTypeEnum.Positive:
			Begintag = "<positive>";
			endTag = "</positive>";
			break;
		case ColorTypeEnum.Negative:
			Begintag = "<negative>";
			endTag = "</negative>";
			break;
		}
		resultString += string.Format("{0}{1}{2}", Begintag, textBetweenColorText, endTag);
	}
	
    /// <summary>
    /// Method to remove a desc and its tag in a block
    /// </summary>
    /// <returns>The block without the Tag</returns>
    private string GetTextFromTag(ref string text, string tag, bool removeFromText)
    {
        // Uses the first opening tag and the first closing tag, and returns the inner text without
        // the tags, or empty when either tag is missing. 'a<EFFECT>x</EFFECT>b' returns x and,
        // when removeFromText is true, leaves 'ab'.
        string beginTag = tag;
        string endTag = tag.Insert(1, "/");
        int beginBlock = text.IndexOf(beginTag);
        int endBlock = text.IndexOf(endTag);
        string block = string.Empty;

        if (beginBlock != -1 && endBlock != -1)
        {
            block = text.Substring(beginBlock, endBlock - beginBlock + endTag.Length);
            block = block.Replace(beginTag, string.Empty).Replace(endTag, string.Empty);
            if (removeFromText)
                text = text.Remove(beginBlock, endBlock - beginBlock + endTag.Length);
        }
        return block;
    }




	/// <summary>
	/// Method use to convert seconds in classic time format [h, min, sec]
	/// </summary>
    public static string Time(TimeSpan time)
    {
        // Uses the Hours component, so whole days are dropped. Below a non-zero unit, every
        // smaller unit is shown, each preceded by a space: 3603 seconds gives '1h 0m 3s', 5
        // minutes 3 seconds gives ' 5m 3s' with a leading space, and 0 gives an empty string.
        StringBuilder timetext = new StringBuilder();
        if (time.Hours > 0)
        {
            timetext.Append(string.Format("{0}h", time.Hours));
        }

        if (time.Hours > 0 || time.Minutes > 0)
        {
            timetext.Append(string.Format(" {0}m", time.Minutes));
        }

        if (time.Hours > 0 || time.Minutes > 0 || time.Seconds > 0)
        {
            timetext.Append(string.Format(" {0}s", time.Seconds));
        }
        return timetext.ToString();
    }

    /// <summary>
    /// Method to clean up division tag in the insppector listview
    /// </summary>
    private void RemoveUnusedTags(ref string text)
    {
        // Section markers are always removed. The rest runs only when the description has <line>
        // separators and asks for validation with <ValidateSections>.
        text = text.Replace("<InspectSection>", string.Empty).Replace("</InspectSection>", string.Empty);

        // vérifier le nombre de lignes    
        if (text.Contains(LINE_SEPERATOR) && text.Contains("<ValidateSections>"))
        {

            // Each piece between <line> separators is kept only if something remains once its tags
            // are removed. <icon...> and <*F...> tags become the word icon, so image-only pieces
            // still count as content.
            string[] lines = text.Split(new string[] { LINE_SEPERATOR }, StringSplitOptions.None);
            text = string.Empty;
            for (int i = 0; i < lines.Length; ++i)
            {
                int firstTag = 0;
                int secondTag = 0;
                string commandLightString = string.Empty;
                int iteration = 0;
                commandLightString = lines[i];
                // At most 30 tags are stripped from each piece.
                while (firstTag != -1 && secondTag != -1 && iteration < 30)
                {
                    firstTag = commandLightString.IndexOf("<");
                    secondTag = commandLightString.IndexOf(">");
                    if (firstTag != -1 && secondTag != -1)
                    {
                        string compareString = commandLightString.Substring(firstTag, 3);
                        if (compareString == "<ic" || compareString == "<*F")
                        {
                            commandLightString = commandLightString.Remove(firstTag, secondTag + 1 - firstTag);
                            commandLightString = commandLightString.Insert(firstTag, "icon"); // Do not remove. Need remplace balise for calculate the number of line
                        }
                        else
                        {
                            commandLightString = commandLightString.Remove(firstTag, secondTag + 1 - firstTag);
                        }
                    }
                    ++iteration;
                }
                commandLightString.Trim();

                // Kept pieces are joined with <line>. When the last piece is dropped, the
                // separator left after the previous kept piece is removed.
                if (!string.IsNullOrEmpty(commandLightString))
                {
                    text = text + lines[i];
                    if (i != lines.Length - 1) //if it's not the last line, we add a desc line seperator (<line>)
                    {
                        text = text + LINE_SEPERATOR;
                    }
                }
                else if (i == (lines.Length - 1) && !string.IsNullOrEmpty(text))
                {
                    int lastLineSeperatorIndex = text.LastIndexOf(LINE_SEPERATOR, text.Length);
                    if (lastLineSeperatorIndex != -1)
                    {
                        text = text.Remove(lastLineSeperatorIndex, LINE_SEPERATOR.Length);
                    }
                }
            }
        }

        // vérifier le nombre dans éléments dans la référence (icones, boutons, etc)
        text = text.Replace("<ValidateSections>", string.Empty);
    }

    /// <summary>
    /// Remove a part of the description who is unused for the item or the method called to find an existing token failed
    /// </summary>
    private void RemoveTaggedCommandText(int commandIndex, ref string textToModify)
    {
        // Removes the whole <InspectSection>...</InspectSection> around commandIndex: the nearest
        // opening tag at or before it and the first closing tag after it. Nothing changes if
        // either tag is missing.
        string beginString = "<InspectSection>";
        string endString = "</InspectSection>";
        int beginSectionInspect = textToModify.LastIndexOf(beginString, commandIndex);
        if (beginSectionInspect != -1)
        {
            int endSectionInspect = textToModify.IndexOf(endString, commandIndex);
            if (endSectionInspect != -1)
            {
                textToModify = textToModify.Remove(beginSectionInspect, endSectionInspect + endString.Length - beginSectionInspect);
            }
        }
    }

    /// <summary>
    /// Remove a section of the text. The method will remove the section before and after the command and leave only this command
    /// </summary>
    private void RemoveCommandText(int commandIndex, ref string textToModify)
    {
        // Removes the line holding the command. The start is just after the nearest <br>, <line>
        // or |NAME| before it, or 0 if there is none. The end is just after the next <br> or
        // <line>, or just before the next |NAME|. 'A<br>Req <T><br>B' becomes 'A<br>B'.
        string endOfLineString = NEW_LINE_SEPERATOR;
        string seperatorString = LINE_SEPERATOR;
        string endName = NAME_SEPERATOR;

        //Find the end of the lineText start index
        int newLinePrefixIndex = textToModify.LastIndexOf(endOfLineString, commandIndex);
        int seperatorLinePrefixIndex = textToModify.LastIndexOf(seperatorString, commandIndex);
        int endNamePrefixIndex = textToModify.LastIndexOf(endName, commandIndex);
        // Treating |NAME| as a boundary means a command in the first description line never erases
        // the separator that PreProcessText splits on.
        int prefixIndex = Mathf.Max(endNamePrefixIndex, Mathf.Max(newLinePrefixIndex, seperatorLinePrefixIndex));
        if (prefixIndex == -1)
            prefixIndex = 0;
        else if (prefixIndex == newLinePrefixIndex)
            prefixIndex += endOfLineString.Length;
        else if (prefixIndex == seperatorLinePrefixIndex)
            prefixIndex += seperatorString.Length;
        else if (prefixIndex == endNamePrefixIndex)
            prefixIndex += endName.Length;

        //Find the end of the lineText end index
        newLinePrefixIndex = textToModify.IndexOf(endOfLineString, commandIndex);
        seperatorLinePrefixIndex = textToModify.IndexOf(seperatorString, commandIndex);
        endNamePrefixIndex = textToModify.IndexOf(endName, commandIndex);
        if (newLinePrefixIndex == -1)
            newLinePrefixIndex = int.MaxValue;
        if (seperatorLinePrefixIndex == -1)
            seperatorLinePrefixIndex = int.MaxValue;
        if (endNamePrefixIndex == -1)
            endNamePrefixIndex = int.MaxValue;
        int suffixIndex = Mathf.Min(endNamePrefixIndex, Mathf.Min(newLinePrefixIndex, seperatorLinePrefixIndex));
        // With no boundary after the command, the end is Length - 1, so the last character of the
        // text stays.
        if (suffixIndex == int.MaxValue)
            suffixIndex = textToModify.Length - 1;
        else if (suffixIndex == newLinePrefixIndex)
            suffixIndex += endOfLineString.Length;
        else if (suffixIndex == seperatorLinePrefixIndex)
            suffixIndex += seperatorString.Length;

        textToModify = textToModify.Remove(prefixIndex, suffixIndex - prefixIndex);
    }

    /// <summary>
    /// Counts items per filter category, folding Head and Face into Body and skipping Unknown; any
    /// nested costume pack returns Mask at once. A category holding strictly more than half of the
    /// counted items wins, otherwise Activable. 3 Body and 1 Key gives Body (0.75), while 2 and 2
    /// gives Activable.
    /// </summary>
    private ItemFilterCategory GetItemFilterCategoryPackType(List<int> itemList)
    {
        // default if error value
        ItemFilterCategory packType = ItemFilterCategory.Unknown;

        Dictionary<ItemFilterCategory, int> itemFilterCategoryCounter = new Dictionary<ItemFilterCategory, int>();

        foreach (int aItemId in itemList)
        {
            ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(aItemId);
            if (item != null && item.SubCategoryId == ItemSubCategory.CostumePack)
                return ItemFilterCategory.Mask;

            if (item != null)
            {
                ItemFilterCategory itemFilter = item.InventoryCategoryID;
                if (itemFilter != ItemFilterCategory.Unknown) //Unknown = TB
                {
                    if (itemFilter == ItemFilterCategory.Head || itemFilter == ItemFilterCategory.Face)
                    {
                        itemFilter = ItemFilterCategory.Body;
                    }
                    if (itemFilterCategoryCounter.ContainsKey(itemFilter))
                    {
                        itemFilterCategoryCounter[itemFilter]++;
                    }
                    else
                    {
                        itemFilterCategoryCounter.Add(itemFilter, 1);
                    }
                }
            }
        }

        int max = 0;
        int total = 0;
        foreach (ItemFilterCategory iterator in itemFilterCategoryCounter.Keys)
        {
            if (itemFilterCategoryCounter[iterator] > max)
            {
                max = itemFilterCategoryCounter[iterator];
                packType = iterator;
            }
            total += itemFilterCategoryCounter[iterator];
        }

        // A tie for the top count keeps max at or below half the total, so ties always give
        // Activable. With nothing counted, 0/0 is NaN, the comparison is false, and the result is
        // also Activable.
        return (((float)max / total) > 0.5f) ? packType : ItemFilterCategory.Activable;
    }
    #endregion
}

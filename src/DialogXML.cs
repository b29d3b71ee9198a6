/*
 * Parses dialog XML into conversations grouped by dialog id, resolves each line's text through the
 * inherited localization dictionary, and serves the conversations by dialog and conversation id.
 * Awake names the root XML and registers the instance as GameFlow.DialogXML before running the
 * base setup, and OnApplicationQuit clears the registration. ReadDescriptionXml must run after the
 * localization dictionary has been filled. Otherwise it logs an error and returns, leaving the old
 * data untouched. The three getters only read _dialogDict and return an empty list or null when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using A2m.Server;

public class DialogXML : BundledXML 
{
    /// <summary>
    /// Maps a dialog id to its conversations in file order. A dialog without an id attribute is
    /// stored under -1.
    /// </summary>
    private Dictionary<int, List<Conversation>> _dialogDict = new Dictionary<int, List<Conversation>>();

    protected override void Awake()
    {
        _rootXmlName = "Dialog";
        GameFlow.DialogXML = this;
        base.Awake();
    }

    void OnApplicationQuit()
    {
        GameFlow.DialogXML = null;
    }
	
    public override void ReadDescriptionXml(string filestr)
    {
        if (_localizationDict.Count == 0)
        {
            Debug.LogError("Localization dictionary xml must be read before description xml");
            return;
        }
        _dialogDict.Clear();

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(filestr);

        foreach (XmlNode node1 in xmlDoc.ChildNodes)
        {
            if (node1.Name == "Dialogs")
            {
                foreach (XmlNode dialog in node1)
                {
                    if (dialog.Name == "dialog")
                    {
                        List<Conversation> conversations = new List<Conversation>();
                        int dialogId = -1;
                        string dialogType = string.Empty;

                        foreach (XmlAttribute attr in dialog.Attributes)
                        {
                            if (attr.Name == "id")
                            {
                                dialogId = Int32.Parse(attr.Value);
                            }
                            else if (attr.Name == "type")
                            {
                                dialogType = attr.Value;
                            }
                        }
                        // Only children named conversation are read; other elements at this level
                        // are ignored.
                        foreach (XmlNode conversation in dialog)
                        {
                            if (conversation.Name == "conversation")
                            {
                                List<ConversationLine> lines = new List<ConversationLine>();
                                int conversationId = -1;
                                string prefab = string.Empty;

                                foreach (XmlAttribute attr in conversation.Attributes)
                                {
                                    if (attr.Name == "id")
                                    {
                                        conversationId = Int32.Parse(attr.Value);
                                    }
                                    else if (attr.Name == "prefab_name")
                                    {
                                        prefab = attr.Value;
                                    }
                                }

                                // Every child element becomes a line, whatever its name; comment
                                // or text nodes are skipped. A line with no textid keeps the
                                // default TextId and Text.
                                foreach (XmlNode conversationline in conversation)
                                {
                                    if (conversationline.Attributes == null)
                                        continue;
                                    ConversationLine line = new ConversationLine();
                                    foreach (XmlAttribute attr in conversationline.Attributes)
                                    {
                                        // A textid that is not in the localization dictionary
                                        // still sets the numeric TextId but leaves Text at its
                                        // default.
                                        if (attr.Name == "emote")
                                        {
                                            line.EmoteId = Int32.Parse(attr.Value);
                                        }
                                        if (attr.Name == "textid")
                                        {
                                            line.TextId = Int32.Parse(attr.Value);
                                            if (_localizationDict.ContainsKey(line.TextId))
                                            {
                                                line.Text = _localizationDict[line.TextId];
                                            }
                                        }
                                    }
                                    lines.Add(line);
                                }
                                // Each conversation is given its dialog's id and type, so both are
                                // available from any single conversation.
                                Conversation c = new Conversation(dialogId, dialogType, conversationId, prefab, lines);
                                conversations.Add(c);
                            }
                        }


                        // A repeated dialog id keeps the first dialog's conversations; the later
                        // block is parsed and then dropped.
                        if (!_dialogDict.ContainsKey(dialogId))
                        {
                            _dialogDict.Add(dialogId, conversations);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The loop does not stop at a match, so when two conversations share an id, the later one's
    /// lines are returned. An unknown dialog or conversation yields a new empty list rather than
    /// null.
    /// </summary>
    public List<ConversationLine> GetDialog(int dialogId, int conversationId)
    {
        List<ConversationLine> lines = new List<ConversationLine>();
        if (_dialogDict.ContainsKey(dialogId))
        {
            foreach (Conversation c in _dialogDict[dialogId])
            {
                if (c.ConversationId == conversationId)
                {
                    lines = c.Lines;
                }
            }
        }
        return lines;
    }

    /// <summary>
    /// Same search as GetDialog, but returns the Conversation itself, or null when it is absent.
    /// Again, the last matching conversation wins.
    /// </summary>
    public Conversation GetConversation(int dialogId, int conversationId)
    {
        Conversation converasation = null;
        if (_dialogDict.ContainsKey(dialogId))
        {
            foreach (Conversation c in _dialogDict[dialogId])
            {
                if (c.ConversationId == conversationId)
                {
                    converasation = c;
                }
            }
        }
        return converasation;
    }

    /// <summary>
    /// Returns a new list holding the dialog's conversations, so adding or removing entries does
    /// not change the stored list. An unknown id gives an empty list.
    /// </summary>
    public List<Conversation> GetConversation(int dialogId)
    {
        List<Conversation> lines = new List<Conversation>();

        if (_dialogDict.ContainsKey(dialogId))
        {
            foreach (Conversation c in _dialogDict[dialogId])
            {
                lines.Add(c);
            }
        }
       
        return lines;
    }
}

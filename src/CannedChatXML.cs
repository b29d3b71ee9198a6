/*
 * Builds the canned-chat menu as categories holding sentences that hold specifics, each with a
 * text id, its localized text and an open-item flag. ReadLocalizationXml, overriding the
 * DownloadLocalizationXml hook, fills _dic from the CannedChatDict file or, when that fails, from
 * InternalXMLDownloadFail. ReadDescriptionXml then walks the CannedChat file and takes texts from
 * _dic, so the dictionary must be read first for texts to be filled in. Finished categories are
 * stored in _cannedChatDict by their text id.
 */
using UnityEngine;
using A2m.Server;
using System.Xml;
using System.Collections.Generic;

public class CannedChatXML : DownloadLocalizationXml
{
    private Dictionary<int, CategoryNode> _cannedChatDict = new Dictionary<int, CategoryNode>();

    /// <summary>
    /// Maps text id to localized string; it is never cleared, so a second dictionary read adds to
    /// it.
    /// </summary>
    private Dictionary<int, string> _dic = new Dictionary<int, string>();
        
    // Awake() executes before any OnEnable()
    protected void Awake()
    {
        base.Awake();
    }
    
    void OnApplicationQuit()
    {
    }

    // copied from BundledXML with inconsequential modifications
    public override void ReadLocalizationXml(bool succeed, string filestr)
    {
        // save localized strings into _localizationDict

        XmlDocument d = new XmlDocument();
        d.XmlResolver = null;
        // A failed download or malformed XML falls back to the built-in InternalXMLDownloadFail
        // text, so parsing continues on that document instead.
        if (succeed)
        {
            try
            {
                d.LoadXml(filestr);
            }
            catch (XmlException e)
            {
                Debug.LogError("CannedChatXML.ReadDic didn't find the file " + filestr + " " + e.Message);
                d.LoadXml(InternalXMLDownloadFail.text);
            }        
        }
        else            // couldn't find the xml online or in the client
        {            
            Debug.LogError("CannedChatXML.ReadDic didn't find the file " + filestr);
            d.LoadXml(InternalXMLDownloadFail.text);
        }

        foreach (XmlNode l in d.ChildNodes)
        {
            if (l.Name == "CannedChatDict")
            {
                foreach (XmlNode n in l.ChildNodes)
                {
                    int id = -1;

                    if (n.Name == "text")
                    {
                        foreach (XmlAttribute att in n.Attributes)
                        {
                            if (att.Name == "id")
                            {
                                // int.Parse throws FormatException on a non-numeric id.
                                id = int.Parse(att.Value);
                            }
                        }
                    }
                    else
                    {
                        // Only text elements are stored; other children are skipped.
                        continue;
                    }

                    string value = n.InnerText;
                    // Add throws ArgumentException on a repeated id, including two text elements
                    // that both lack an id and so share -1.
                    _dic.Add(id, value);
                }
            }
        }
    }
    
    public override void ReadDescriptionXml(string filestr)
    {
      // These checks only log; LoadXml below still runs and throws for a null or empty string.
      if (filestr == null)
      {
          Debug.LogError("CannedChatXML.ReadDescriptionXml() filestrL == null!!");
      }
      else
      {
          int length = filestr.Length;
          if (length == 0)
          {
              Debug.LogError("CannedChatXML.ReadDescriptionXml() filestrL == 0!");
          }
      }

        XmlDocument d = new XmlDocument();
        d.XmlResolver = null;
        d.LoadXml(filestr);

        foreach (XmlNode l in d.ChildNodes)
        {
            if (l.Name == "CannedChat")
            {
                foreach (XmlNode n in l.ChildNodes)
                {
                    if (n.Name == "category")
                    {
                        CategoryNode cg = new CategoryNode();
                        
                        foreach (XmlAttribute att in n.Attributes)
                        {
                            if (att.Name == "id")
                            {
                                // A text id absent from _dic leaves Text unassigned.
                                cg.TextId = int.Parse(att.Value);
                                if (_dic.ContainsKey(cg.TextId))
                                {
                                    cg.Text = _dic[cg.TextId];
                                }
                            }
                        }

                        foreach (XmlNode s in n.ChildNodes)
                        {
                            if (s.Name == "sentence")
                            {
                                SentenceNode sn = new SentenceNode();
                                bool need_inventory = false;
                                
                                foreach (XmlAttribute att in s.Attributes)
                                {
                                    if (att.Name == "id")
                                    {
                                        sn.TextId = int.Parse(att.Value);
                                        if (_dic.ContainsKey(sn.TextId))
                                        {
                                            sn.Text = _dic[sn.TextId];
                                        }                                        
                                    }
                                    else if (att.Name == "need_open_item")
                                    {
                                        // bool.Parse accepts "true" or "false" in any letter case
                                        // and throws on anything else.
                                        need_inventory = bool.Parse(att.Value);
                                    }
                                }

                                foreach (XmlNode p in s.ChildNodes)
                                {
                                    if (p.Name == "specifics")
                                    {
                                        SpecificNode spn = new SpecificNode();
                                        bool need_inventory2 = false;
                                        
                                        foreach (XmlAttribute att in p.Attributes)
                                        {
                                            if (att.Name == "id")
                                            {
                                                spn.TextId = int.Parse(att.Value);
                                                if (_dic.ContainsKey(spn.TextId))
                                                {
                                                    spn.Text = _dic[spn.TextId];
                                                }
                                            }
                                            else if (att.Name == "need_open_item")
                                            {
                                                need_inventory2 = bool.Parse(att.Value);
                                            }
                                        }

                                        // Flags are applied after the attribute loop, so attribute
                                        // order does not matter.
                                        spn.OpenInventory = need_inventory2;
                                        // Each specific is keyed by its own text id within its
                                        // sentence.
                                        sn.Specifics.Add(spn.TextId, spn);
                                    }
                                }
                                
                                sn.OpenInventory = need_inventory;
                                cg.Sentences.Add(sn.TextId, sn);                                
                            }
                        }
                        // A category is stored only after all its sentences are built; a repeated
                        // category id makes Add throw ArgumentException.
                        _cannedChatDict.Add(cg.TextId, cg);
                    }                    
                }
            }
        }
    }
}

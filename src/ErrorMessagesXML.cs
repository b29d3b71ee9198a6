/*
 * Builds a table of error messages from localized XML, keyed by three-digit code, and answers
 * lookups by that code. Awake registers the instance as GameFlow.ErrorMessages and
 * OnApplicationQuit clears it. ReadDescriptionXml needs the inherited localization dictionary to
 * be filled first, and it sets ErrorMessageDownloaded once a parse completes. GetErrorMessage
 * returns the stored entry, or a generated disconnection message for an unknown code.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using A2m;
using GameError;
using A2m.Server;

public class ErrorMessagesXML : BundledXML 
{
	private Dictionary<int, GameError.ErrorData> _errorNodes = new Dictionary<int, GameError.ErrorData>();
    /// <summary>
    /// Set to true only after a parse runs to the end. It stays false if the localization check
    /// returns early or loading the XML throws.
    /// </summary>
    public bool ErrorMessageDownloaded;

	protected override void Awake()
    {
		_rootXmlName = "ErrorMessage";
		GameFlow.ErrorMessages = this;
        base.Awake();
    }

	void OnApplicationQuit()
    {
		GameFlow.ErrorMessages = null;
	}

    public override void ReadDescriptionXml(string filestr)
    {
        if (_localizationDict.Count == 0)
        {
            Debug.LogError("Localization dictionary xml must be read before description xml");
            return;
        }
        
		_errorNodes.Clear();

		
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(filestr);
		
		
        foreach (XmlNode node1 in xmlDoc.ChildNodes)
        {
            if (node1.Name == "error_messages")
            {
                foreach(XmlNode node2 in node1)
                {
				   	if(node2.Name == "error_message")
                   	{
						int errorType = -1;
						int errorCode = -1;
                       	string text = string.Empty;
						ErrorData.WindowType windowType = ErrorData.WindowType.GeneralMessage;
						bool resetAfterClosed = false;
			
						try
                        {
							foreach(XmlAttribute attr in node2.Attributes)
		                	{
								if(attr.Name == "code")
								{
									// Splits the three-digit code: 412 gives errorCode 12 and
									// errorType 4.
									int errorCode3Digit = ParseInt(attr.Value);
									errorCode = errorCode3Digit % 100;
									errorType = (errorCode3Digit - errorCode) / 100;
								}
								else if(attr.Name == "textid")
								{
									int textId = Int32.Parse(attr.Value);
									if (_localizationDict.ContainsKey(textId))
                                    {
										text = _localizationDict[textId];
									}
								}
								else if(attr.Name == "type")
								{
									// An unknown type value logs an error and falls back to
									// GeneralMessage, which is also the default for a row without
									// a type.
									if(attr.Value == "Disconnection")
                                    {
										windowType = ErrorData.WindowType.Disconnection;
									}
									else if(attr.Value == "TechnicalIssue")
                                    {
										windowType = ErrorData.WindowType.TechnicalIssue;
									}
									else if(attr.Value == "GeneralMessage")
                                    {
										windowType = ErrorData.WindowType.GeneralMessage;
									}
									else
                                    {
										Debug.LogError("Unhandled message type: "+ attr.Value);
										windowType = ErrorData.WindowType.GeneralMessage;
									}
								}
								else if(attr.Name == "require_reset")
								{
									// The comparison ignores case: "True" and "TRUE" enable the
									// reset, and any other value disables it.
									if(attr.Value.ToLower() == "true")
                                    {
										resetAfterClosed = true;
									}
									else
                                    {
										resetAfterClosed = false;
									}	
								}
								
		                	}
                        }
                        catch (System.Exception e)
                        {
                            // An exception stops reading this row's remaining attributes, but the
                            // row is still added below with the values read so far.
                            Debug.LogError(e.Message);
                        }

                        // The duplicate check uses the three-digit form, matching the key, so a
                        // repeated code keeps its first row.
                        if(!_errorNodes.ContainsKey(errorType * 100 + errorCode)) 
						{

                            ErrorData error = new ErrorData((TNNWCode.ErrorType)errorType, errorCode, TNNWCode.When.Unknown, windowType, resetAfterClosed, text);
							_errorNodes.Add(error.Get3DigitForm(), error);
					    }
                    }
                }
            }
        }
        LogFacade.debug(LogFacade.Context.ErrorMessagesXML, "ErrorMessageDownloaded = true;");
        ErrorMessageDownloaded = true;
    }

	public GameError.ErrorData GetErrorMessage(int threeDigitCode)
    {
		
		if(_errorNodes.ContainsKey(threeDigitCode))
		{
			GameError.ErrorData error = _errorNodes[threeDigitCode];

            // Stamps the current GameGlobals.Notifier.When onto the entry before returning it.
            error.W = GameGlobals.Notifier.When;
            return error;
		}
		
		
		// An unknown code gets a generated message, split the same way as during parsing. It is
		// shown as a Disconnection window that requires a reset, with fixed English text instead
		// of localized text.
		int errorCode = threeDigitCode % 100;
		int errorType = (threeDigitCode - errorCode) / 100;
		return new ErrorData((GameError.TNNWCode.ErrorType)errorType, errorCode, GameGlobals.Notifier.When, ErrorData.WindowType.Disconnection, true, "Connection to server has been lost. Please try again later.");
	}
}

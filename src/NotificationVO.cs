using System;
using UnityEngine;

/// <summary>
/// Object class that holds the information contained by a notification.
/// </summary>
public class NotificationVO
{
    public string AssetName;
    public object Data;
    public bool IsRead = false;
    /// <summary>
    /// This is a 64-bit id. For pet egg entries it holds the int ItemId rather than a message id.
    /// </summary>
    public Int64 MessageId;
    
    #region Constructors
    public override string ToString()
    {
        return string.Format("[NotificationVO: AssetName={0}, IsRead={1}, MessageId={2}, Data={3}",
            AssetName, IsRead, MessageId, Data);
    }
    #endregion
}

/*
 * Drives a two-state membership button that shows either a guest-pass countdown label or a
 * become-a-member background, chosen through SetButtonInfo. Event handlers feed it. A guest-pass
 * expiry time goes through StartTimer, which turns it into seconds left against the server clock
 * and keeps it in _remainingTime. A subscription update clears that timer and switches to the
 * member button. ConvertTo24HFormat and TimeDisplayformat turn seconds into zero-padded hour and
 * minute text, and OnApplicationQuit detaches the handlers, while the level-load and
 * player-instantiated handlers detach themselves after their first useful call.
 */
using UnityEngine;
using System;

public class UIGuestPassTimer : MonoBehaviour
{
    public enum ButtonType{
        BecomeAMember,
        GuestPassTimer,
        COUNT
    }
    private UILabel _guestPassTimerLabel;
    private UILabel _labelLabel;
    private UILabel _defaultBackgroundLabel;
    private UIInspector _buttonInspector;
    public Texture2D[] ButtonImage;
    public string[] InspectString;
    /// <summary>
    /// COUNT matches neither real state, so the first SetButtonInfo call always applies its
    /// settings.
    /// </summary>
    private ButtonType _lastButtonType = ButtonType.COUNT;
    private bool _playerInstantiated = false;
    /// <summary>
    /// Seconds until expiry; -1 means no running timer.
    /// </summary>
    private float _remainingTime = -1;
    
    private string _guestPassExpire = "V_GUEST_PASS_EXPIRE";
    private bool _newLevelLoaded = false;
    
    public ButtonType GetButtonType(){
        return _lastButtonType;
    }
    /// <summary>
    /// Acts only when the type changes. The enum value indexes InspectString and ButtonImage, and
    /// an array too short for it gives an empty name or a null image instead of throwing.
    /// </summary>
    private void SetButtonInfo(ButtonType buttonType){
        if(_lastButtonType != buttonType){
            ButtonType type = (ButtonType)buttonType;
            int index = (int)type;
            
            if(_buttonInspector != null){
                _buttonInspector.InspectName = InspectString.Length > index ? InspectString[index] : string.Empty;
                _buttonInspector.InspectIcon = ButtonImage.Length > index ? ButtonImage[index] : null;
            }
            if(_labelLabel != null){
                _labelLabel.ChangeNormalBackground(ButtonImage.Length > index ? ButtonImage[index] : null);
            }
            if(type == ButtonType.BecomeAMember){
                _guestPassTimerLabel.SetText(string.Empty);
            }
            _guestPassTimerLabel.SetDisplay(buttonType == ButtonType.GuestPassTimer);
            _defaultBackgroundLabel.SetDisplay(buttonType == ButtonType.BecomeAMember);
            
            _lastButtonType = buttonType;
        }
    }
    /// <summary>
    /// Below the threshold it adds 60 before truncating and shows hours:minutes, so 125 becomes
    /// 185, which is 3 minutes and 0 hours and gives "00:03". Otherwise it adds 3600 and shows
    /// hours only.
    /// </summary>
    private string ConvertTo24HFormat(float remainingTime){
        if(remainingTime < (60 * 60 * 1000)){
            remainingTime += (60);
            int totalSeconds = (int)remainingTime;
            int minits = totalSeconds/60;
            int hours = minits/60;
            minits -= (hours * 60);

            return string.Format("{0}:{1}", TimeDisplayformat(hours), TimeDisplayformat(minits));
        }else{
            remainingTime += (3600);
            int totalSeconds = (int)remainingTime;
            int minits = totalSeconds/60;
            int hours = minits/60;
            minits -= (hours * 60);

            return string.Format("{0}", TimeDisplayformat(hours));
        }
    }
    /// <summary>
    /// Zero and negatives give "00", one digit gets a leading zero (7 gives "07"), and larger
    /// values print as they are, so 123 stays "123".
    /// </summary>
    private string TimeDisplayformat(int timeValue){
        string returnValue = string.Empty;
        
        if(timeValue <= 0)
            return "00";
        if(timeValue < 10){
            returnValue = string.Format("0{0}", timeValue);
        }
        else{
            returnValue = timeValue.ToString();
        }
        
        return returnValue;
    }
    private void OnGuestPassExpire(long expirationTime){
        StartTimer(expirationTime);
    }
    private void OnApplicationQuit(){
        
        GameGlobals.CharacterHandler.OnGuestPassExpire -= OnGuestPassExpire;
        GameFlow.PlayerInstantiated -= PlayerInstantiated;
        GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;
        GameFlow.OnLoadLevel -= OnLoadLevel;
        
    }
    private void OnLoadLevel(string levelname){
        // The handler detaches itself, so only the first level load after subscribing sets the
        // flag.
        _newLevelLoaded = true;
        GameFlow.OnLoadLevel -= OnLoadLevel;
    }
    
    /// <summary>
    /// Converts the room clock to epoch milliseconds so it matches expirationTime; the difference
    /// over 1000 is seconds, so 90000 ms ahead gives 90. A past or current expiry leaves
    /// _remainingTime unchanged.
    /// </summary>
    private void StartTimer(long expirationTime){
        System.DateTime serverTime = Clock.RoomTimeToDateTime(Clock.time);
        
        long javaDate = A2m.Server.SyncClock.ConvertDotNetDateToJavaDate(serverTime);
        
        float remainTime = (expirationTime - javaDate)/1000f;
        if(remainTime >0)
            _remainingTime = remainTime;
    }
    private void PlayerInstantiated(bool isIntantiated){
        if(isIntantiated){
            _playerInstantiated = true;
            GameFlow.PlayerInstantiated -= PlayerInstantiated;
            if(GameGlobals.CharacterInfos.PlayerInfos.Character.ShouldExpireGuestPass){
            }
        }
    }
    /// <summary>
    /// An unsubscribe (false) changes nothing.
    /// </summary>
    private void SubscribeStatusUpdated(bool subscribed){
        if(subscribed){
            _remainingTime = -1;
            SetButtonInfo(ButtonType.BecomeAMember);
        }
    }
    /// <summary>
    /// The expiry notice is shown only while the loading screen is enabled.
    /// </summary>
    private void ShowExpireGuestPass(){

        _remainingTime = -1;
        
        if(GameFlow.IsLoadingScreenEnable())
            GameFlow.LoadingScreen.ShowExpireGuestPass();
    }
}

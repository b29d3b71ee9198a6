using UnityEngine;

public class GlobalHud : MonoBehaviour
{
    private UIContainer _fadeOutScreen;
    /// <summary>
    /// Looked up lazily so callers can use it before Awake; needs a child named "FadeOutScreen".
    /// </summary>
    public UIContainer FadeOutScreen
    {
        get
        {
            if(_fadeOutScreen== null)
            {
                _fadeOutScreen = transform.FindChild("FadeOutScreen").GetComponent<UIContainer>();
            }
            return _fadeOutScreen;
        }
    }

    void Awake()
    {
        GameFlow.GlobalHud = this;
        transform.parent = RoomManager.GetPermanentUIFolder().transform; //so that is stays in every scene unless it gets destroyed
    }
}

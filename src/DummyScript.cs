/*
 * Test scene driver. It hides the loading screen, copies the player's character data, then
 * searches each frame for PaperDollMonkey. Once found, it applies that customization to the doll
 * and moves it to the origin. Holding Right Arrow cross-fades the doll's LauncherIN01 animation,
 * and a button loads the play level.
 */
using UnityEngine;

public class DummyScript : MonoBehaviour
{
    public GameObject PaperMonkey;

    private CustomAvatarController _avatarCustomizationController;
    private A2m.Server.CharacterLightData _character;
    private bool _foundPaperDollMonkey;

    void Start()
    {
        GameFlow.EnableLoadingScreen(false, false);
        _character = new A2m.Server.CharacterLightData((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character);
        _foundPaperDollMonkey = false;
    }

    // Update is called once per frame
    void Update()
    {
        // The doll may appear after Start, so the search repeats each frame until the first
        // success.
        if (!_foundPaperDollMonkey)
        {
            string _name = "PaperDollMonkey";
            GameObject go = GameObject.Find(_name);
            if (go != null)
            {
                _foundPaperDollMonkey = true;
                _avatarCustomizationController = go.GetComponent<CustomAvatarController>();
                _avatarCustomizationController.SetCustomizationWithCB(_character, false, gameObject);
                _avatarCustomizationController.transform.position = new Vector3(0f, 0f, 0f);
            }
        }

     	// The controller check skips the animation until the doll has been found.
     	if (Input.GetKey(KeyCode.RightArrow) && _avatarCustomizationController)
        {
            _avatarCustomizationController.GetComponent<Animation>().CrossFade("LauncherIN01");
        }   
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 10, 150, 100), "Go to Game"))
        {
            GameFlow.ServerManager.StartLoadPlayLevel();
        }
    }
}

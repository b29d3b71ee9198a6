/*
 * Checkpoint trigger. On activation it sets the player's spawn point index and opens the Hands
 * menu, which a one-time callback sets to the Grab cursor. Deactivation does nothing. Animation
 * events create particle effects in six slots: the first three use FXPrefabs[0] and the next three
 * use FXPrefabs[1]. LateUpdate pins slot i to FXTransforms[i % 3], and stop events cycle through
 * slots 0 to 2 only.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/CheckPoint")]
public class TriggerCheckPoint : TriggerCoopController
{
    public GameObject[] FXPrefabs = null;
    public Texture2D CheckPointTexture = null;
    public Transform[] FXTransforms = null;
    /// <summary>
    /// Six effect slots, filled in order by the play callback and overwritten once the counter
    /// wraps.
    /// </summary>
    private ParticleScript[] _particleScripts = new ParticleScript[6];
    private int _playFXCounter = 0;
    private int _stopFXCounter = 0;
    /// <summary>
    /// Stays at 1 unless SetSpawnpointIndex changes it before activation.
    /// </summary>
    private int _spawnPointIndex = 1;

    protected override void OnActivation(float activationTime)
    {
        base.OnActivation(activationTime);        
        GameFlow.PlayerController.SetSpawnPoint(_spawnPointIndex);
        
        // The handler is registered before OpenMenu so it catches the instantiation, and it
        // removes itself afterwards.
        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuHands;
        GameFlow.HUDWindow.Hands.BlockInput = false;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Hands);   
    }
	
    private void OpenMenuHands(string menuName, object data)
    {
        if(menuName == GameFlow.HUDWindow.Hands.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuHands;
            UIHands uiHands = GameFlow.HUDWindow.Hands.Menu.GetComponent<UIHands>();
            uiHands.Initialize(null, (int)UIHands.HandsCursorType.Grab);
        }
    }
	
    /// <summary>
    /// Empty override, so no deactivation behaviour of the base class runs.
    /// </summary>
    protected override void OnDeactivation()
    {
    }

   
    public void SetSpawnpointIndex(int spawnpointIndex)
    {
        _spawnPointIndex = spawnpointIndex;
    }

    void LateUpdate()
    {
        for (int i = 0; i < 6; ++i)
        {
            if (_particleScripts[i] != null)
            {
                // Example: slot 4 follows FXTransforms[1].
                int j = i % 3;
                _particleScripts[i].transform.position = FXTransforms[j].position;
            }
        }
    }

    void OnPlayCallbackParticles(AnimationEvent animEvent)
    {
        int index = 0;
        // Counter values 0 to 2 pick prefab 0, and values 3 to 5 pick prefab 1.
        if ((_playFXCounter / 3) != 0)
            index = 1;
        GameObject fxObject = (GameObject)Instantiate(FXPrefabs[index], Vector3.zero, Quaternion.identity);
        fxObject.transform.parent = transform;
        _particleScripts[_playFXCounter] = fxObject.GetComponent<ParticleScript>();
        ++_playFXCounter;
        // Wraps after six plays, so later effects replace the references in slots from 0 upward.
        if (_playFXCounter >= 6)
            _playFXCounter = 0;
    }

    void OnStopCallbackParticles(AnimationEvent animEvent)
    {
        if (_particleScripts[_stopFXCounter] != null &&
            _particleScripts[_stopFXCounter].ParticlesEmitters != null)
        {
            _particleScripts[_stopFXCounter].StopEmit();
        }
        ++_stopFXCounter;
        // Wraps at 3, so only slots 0 to 2 are ever stopped.
        if (_stopFXCounter >= 3)
            _stopFXCounter = 0;
    }
}

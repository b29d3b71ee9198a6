/*
 * Tracks hoops by group id, counts how many in each group have been triggered, and plays a
 * per-step sound through the group's master hoop. When the count reaches the group's size, it
 * reports success, plays the group-complete animation on every hoop and schedules a reset five
 * seconds later, which Update carries out. All registrations are cleared on level change, and
 * hoops register themselves again in their Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HoopsManager : MonoBehaviour 
{
    private Dictionary<int, List<HoopController>> _hoopGroup;
    private Dictionary<int, int> _hoopGroupInterationCount;
    private Dictionary<int, List<string>> _hoopSounds;
	private Dictionary<int, HoopController> _hoopMasterControllers;

    /// <summary>
    /// Reset deadline per completed group; 0 marks a group whose reset has already run.
    /// </summary>
    private Dictionary<int, float> _activeHoopGroupIdsAndActiveTimes;

    private float _resetAfterTimeInSeconds = 5.0f;

	void Awake () 
    {
        _hoopGroup = new Dictionary<int, List<HoopController>>();
        _hoopGroupInterationCount = new Dictionary<int, int>();
        _activeHoopGroupIdsAndActiveTimes = new Dictionary<int, float>();
        _hoopSounds = new Dictionary<int, List<string>>();
		_hoopMasterControllers = new Dictionary<int, HoopController>();

        // Set in Awake so hoops can reach the manager from their Start.
        GameFlow.HoopsManager = this;

        GameFlow.OnChangeLevel += OnChangeLevel;

        ResetHoopsManager();
	}


	// Update is called once per frame
    void Update()
    {
        if (_activeHoopGroupIdsAndActiveTimes.Count > 0)
        {
            // Keys are copied first because entries are written inside the loop.
            List<int> ids = new List<int>(_activeHoopGroupIdsAndActiveTimes.Keys);

            foreach (int id in ids)
            {
                if (_activeHoopGroupIdsAndActiveTimes[id] != 0 && Time.time > _activeHoopGroupIdsAndActiveTimes[id])
                {
                    _activeHoopGroupIdsAndActiveTimes[id] = 0;
                    // A timed reset after success reports nothing, unlike a reset from a hoop's
                    // own timer.
                    ResetGroupHoopById(id, false);
                }
            }
        }
    }

    public void ResetGroupHoopById(int hoopGroupId, bool incomplete)
    {
        if (_hoopGroup.ContainsKey(hoopGroupId)
            && _hoopGroupInterationCount.ContainsKey(hoopGroupId))
        {
            List<HoopController> hoopGroups = _hoopGroup[hoopGroupId];
            int tripped = 0;
            for (int i = 0; i < hoopGroups.Count; i++)
            {
                // Counted before StopGroupCompleteAnimation, which restores the inactive material
                // and would clear the tripped state.
                if (hoopGroups[i].IsTripped)
                {
                    tripped++;
                }
                
                hoopGroups[i].StopGroupCompleteAnimation();
            }

            if (incomplete)
            {
                GameGlobals.MinigameHandler.HoopGroupMsg(false, tripped);
            }

            // Only resets the counter; membership, sounds and the master stay registered.
            _hoopGroupInterationCount[hoopGroupId] = 0;
        }
    }

    public void AddHoopControllerToGroup(HoopController hoopController)
    {
        if (!_hoopGroup.ContainsKey(hoopController.HoopGroupId))
        {
            _hoopGroup[hoopController.HoopGroupId] = new List<HoopController>();
        }

        if (!_hoopGroupInterationCount.ContainsKey(hoopController.HoopGroupId))
        {
            _hoopGroupInterationCount[hoopController.HoopGroupId] = 0;
        }

        _hoopGroup[hoopController.HoopGroupId].Add(hoopController);
    }

    public void RegisterHoopSounds(HoopController masterHoopController, List<string> hoopSounds)
    {
        // The first master registered for a group wins, and later ones are ignored.
        if (!_hoopSounds.ContainsKey(masterHoopController.HoopGroupId) && 
			!_hoopMasterControllers.ContainsKey(masterHoopController.HoopGroupId))
        {
            _hoopSounds[masterHoopController.HoopGroupId] = hoopSounds;
			_hoopMasterControllers[masterHoopController.HoopGroupId] = masterHoopController;
        }
    }

    public void CheckHoopGroupInteraction(int hoopGroupId, HoopController currentHoopController)
    {
        if (_hoopGroup.ContainsKey(hoopGroupId) && _hoopGroupInterationCount.ContainsKey(hoopGroupId))
        {
            // The count is raised before the sound is chosen, so the first hoop triggered plays
            // sound 0.
            _hoopGroupInterationCount[hoopGroupId]++;

            List<string> hoopSounds = _hoopSounds[hoopGroupId];
            PlayHoopSound(hoopGroupId, hoopSounds, currentHoopController);

            // With three hoops, the third trigger completes the group and the counter returns to
            // 0.
            if (_hoopGroupInterationCount[hoopGroupId] >= _hoopGroup[hoopGroupId].Count)
            {
                // all the hoops in this group have been interacted!!!
                _hoopGroupInterationCount[hoopGroupId] = 0;

                float endTime = Time.time + _resetAfterTimeInSeconds;
                _activeHoopGroupIdsAndActiveTimes[hoopGroupId] = endTime;

                List<HoopController> hoopsGroups = _hoopGroup[hoopGroupId];
                // The master is looked up from the first hoop's group, and its HoopGroupStringId
                // is sent with the success message.
                HoopController masterHoop = GetHoopGroupMasterController(hoopsGroups[0]);
                GameGlobals.MinigameHandler.HoopGroupMsg(true, hoopsGroups.Count, masterHoop.HoopGroupStringId);

                for (int i = 0; i < hoopsGroups.Count; i++)
                {
                    hoopsGroups[i].PlayGroupCompleteAnimation();
                }
            }
        }
        else
        {
            Debug.LogWarning("Trying to access a non-existant hoop group Id : " + hoopGroupId);
        }

    }

    private void PlayHoopSound(int hoopGroupId, List<string> hoopSounds, HoopController currentHoopController)
    {
        int currentHoopIndex = _hoopGroupInterationCount[hoopGroupId];
        HoopController masterHoopController = _hoopMasterControllers[hoopGroupId];

        string soundToPlay = hoopSounds[0];
        int soundIndex = currentHoopIndex - 1;

        // Counts beyond the list fall back to the first sound; with three sounds, a fourth trigger
        // plays sound 0.
        if (soundIndex >= 0 && soundIndex < hoopSounds.Count)
        {
            soundToPlay = hoopSounds[soundIndex];
        }

        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("GroupId : " + hoopGroupId + 
                                         " indexOfSoundToPlay : " + soundIndex + 
                                         " , soundToPlay : " + soundToPlay);
        }

        SoundController masterControllerSound = masterHoopController.GetComponent<SoundController>();
        // Played through the master's SoundController but passed the transform of the hoop just
        // triggered.
        masterControllerSound.PlaySound(soundToPlay, currentHoopController.transform, -1, true, 1f);
    }

    private void OnChangeLevel()
    {
        ResetHoopsManager();
    }

    private void ResetHoopsManager()
    {
        _activeHoopGroupIdsAndActiveTimes.Clear();
        _hoopGroup.Clear();
        _hoopGroupInterationCount.Clear();
        _hoopSounds.Clear();
        _hoopMasterControllers.Clear();
    }

    public HoopController GetHoopGroupMasterController(HoopController hoop)
    {
        if (!_hoopGroup.ContainsKey(hoop.HoopGroupId))
        {
            return null;
        }

        List<HoopController> hoopsGroups = _hoopGroup[hoop.HoopGroupId];
        foreach (var hoopController in hoopsGroups)
        {
            // Returns the first hoop flagged as master, or null when the group is unknown or has
            // none.
            if (hoopController.IsMasterController)
            {
                return hoopController;
            }
        }

        return null;
    }
}

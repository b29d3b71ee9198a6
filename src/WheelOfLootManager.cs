/*
 * Queues wheel-of-loot requests and shows them as WheelOfLoot instances under this object.
 * Requests arrive through OnWheelOfLootDisplay or InitWheel and are added to _wheelOfLootList.
 * UpdateDisplayWheel then starts at most one waiting request per call, skipping those too close to
 * a wheel already shown. When a wheel reports WheelOfLootDone, the request's callback runs, its
 * object is destroyed and the next waiting request is tried; a level change drops them all.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public class WheelOfLootManager : MonoBehaviour {
    
    /// <summary>
    /// One request; WheelGameObject stays null until the request is shown, which is how
    /// UpdateDisplayWheel tells waiting requests from shown ones.
    /// </summary>
    public class WheelOfLootListElement {
        public List<Item>   ItemsLooted;
        public List<ItemDescription> LootableItems;
        public Vector3      ObjectPosition;
        public string       Emote;
        public OnWheelOfLootDone DoneCB;
        public GameObject   WheelGameObject;
        /// <summary>
        /// A shown debug wheel does not hold back other wheels near it.
        /// </summary>
        public bool IsDebug;

        public WheelOfLootListElement(List<Item> itemsLooted, List<ItemDescription> lootableItems, Vector3 objectPosition, string emote, OnWheelOfLootDone doneCB, bool isDebug) {
            ItemsLooted         = itemsLooted;
            LootableItems       = lootableItems;
            ObjectPosition      = objectPosition;
            Emote               = emote;
            DoneCB              = doneCB;
            WheelGameObject     = null;
            IsDebug = isDebug;
        }
    }

    /// <summary>
    /// World distance under which a waiting wheel is held back by one already shown.
    /// </summary>
    const float SAFE_DISTANCE_TO_INIT = 0.3f;

    public delegate void OnWheelOfLootDone();

    public GameObject WheelOfLootPrefab;

    private bool _instantWheelCheat = false;
    public bool InstantWheelCheat { get { return _instantWheelCheat; } set { _instantWheelCheat = value; } }

    private int _fastWheelCheat = 0;
    public int FastWheelCheat { get { return _fastWheelCheat; } set { _fastWheelCheat = value; } }

    List<WheelOfLootListElement> _wheelOfLootList = new List<WheelOfLootListElement>();

    void Start() {

        GameFlow.OnChangeLevel += OnChangeLevel; // Cleanup wheels on lvl changes. Not on loadLvl. (allow display on WoL on MMO Lvl while transitionning to starterZone lvl)
        GameGlobals.InventoryHandlerInfo.OnWheelOfLootDisplay += OnWheelOfLootDisplay;
    }

    void OnApplicationQuit() {
        GameFlow.OnChangeLevel -= OnChangeLevel;
        GameGlobals.InventoryHandlerInfo.OnWheelOfLootDisplay -= OnWheelOfLootDisplay;
    }

    /// <summary>
    /// Resolves the scene object to get the wheel position (the player's when the object is
    /// missing), a done callback for loyalty chests, and the emote. Breakable objects get none, so
    /// their wheel plays a sound instead.
    /// </summary>
    public void OnWheelOfLootDisplay(List<Item> itemsLooted, List<ItemDescription> lootableItems, string gameObjectID, bool isDebug) {

        GameObject sceneObject = GameFlow.GetSceneObject(gameObjectID);
        BreakableObjStatus breakableObjStatus = sceneObject == null ? null : sceneObject.GetComponent<BreakableObjStatus>();
        BaseChestController chestController = sceneObject == null ? null : sceneObject.GetComponent<BaseChestController>();
        OnWheelOfLootDone    doneCB = null;
        if (chestController != null && chestController.IsLoyaltyChest) {
            doneCB = new OnWheelOfLootDone(chestController.WheelOfLootDoneCB);
        }
        Vector3 positionWheel = sceneObject == null ? GameFlow.Player.transform.position : sceneObject.transform.position;

        OnWheelOfLootDisplay(itemsLooted, lootableItems, positionWheel, breakableObjStatus == null ? "VictoryLoot" : string.Empty, doneCB, isDebug);
    }

    public void OnWheelOfLootDisplay(List<Item> itemsLooted, List<ItemDescription> lottableItems, Vector3 objectPosition, string emote, OnWheelOfLootDone doneCB, bool isDebug) {
        InitWheel(itemsLooted, lottableItems, objectPosition, emote, doneCB, isDebug);
    }

    void OnChangeLevel() {
        // Iterates backward because RemoveElement takes entries out of the list.
        for (int i = _wheelOfLootList.Count-1; i >= 0; i--) { // now need to cleanup the wheel of loot on level change so as to avoid closed chests to remain stuck in the wheel queue
            RemoveElement(_wheelOfLootList[i]);
        }
    }

    public void InitWheel(List<Item> itemsLooted, List<ItemDescription> lootableItems, Vector3 objectPosition, string emote, OnWheelOfLootDone doneCB, bool isDebug) {
        // Requests made during a loading screen are dropped, not queued.
        if (!GameFlow.IsLoadingScreenEnable()) { // don't cause issues if wheel of loot is achieved after releasing the loading handle
            _wheelOfLootList.Add(new WheelOfLootListElement(itemsLooted, lootableItems, objectPosition, emote, doneCB, isDebug));
            UpdateDisplayWheel();
        }
    }

    /// <summary>
    /// Scans in queue order and shows the first waiting request with no shown, non-debug wheel
    /// within SAFE_DISTANCE_TO_INIT. The break limits this to one per call, and WheelOfLootDone
    /// calls it again when a wheel ends.
    /// </summary>
    void UpdateDisplayWheel() {

        for (int i = 0; i < _wheelOfLootList.Count; i++) {
            if (_wheelOfLootList[i].WheelGameObject == null) {

                bool notDisplayItDistanceTooCloseToAnother = true;

                for (int j = 0; j < _wheelOfLootList.Count; j++) {

                    if (_wheelOfLootList[j].WheelGameObject != null && !_wheelOfLootList[j].IsDebug && Vector3.Distance(_wheelOfLootList[j].ObjectPosition, _wheelOfLootList[i].ObjectPosition) < SAFE_DISTANCE_TO_INIT) {
                        notDisplayItDistanceTooCloseToAnother = false;
                        break;
                    }
                }

                if (notDisplayItDistanceTooCloseToAnother) {
                    InitWheel(_wheelOfLootList[i]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates and parents the wheel before WheelOfLoot.InitWheel, which may call
    /// WheelOfLootDone straight away and remove this element again.
    /// </summary>
    void InitWheel(WheelOfLootListElement wheelOfLootElement) {
        wheelOfLootElement.WheelGameObject = GameObject.Instantiate(WheelOfLootPrefab) as GameObject;
        wheelOfLootElement.WheelGameObject.transform.parent = this.transform;

        transform.GetComponent<UIContainer>().UpdateChilds();

        wheelOfLootElement.WheelGameObject.GetComponent<WheelOfLoot>().InitWheel(wheelOfLootElement);
    }

    public void WheelOfLootDone(WheelOfLootListElement wheelOfLootElement) {

        if (wheelOfLootElement.DoneCB != null) {
            wheelOfLootElement.DoneCB(); // inform the chest (if we have one) that we are over. If chest is destroyed, it will cancel this event
        }

        RemoveElement(wheelOfLootElement);
        UpdateDisplayWheel();
    }

    /// <summary>
    /// Destroys the wheel object if it is shown, and removes the request whether it is waiting or
    /// shown.
    /// </summary>
    void RemoveElement(WheelOfLootListElement wheelOfLootElement) {
        if (wheelOfLootElement.WheelGameObject != null) {
            GameObject.Destroy(wheelOfLootElement.WheelGameObject);
        }
        _wheelOfLootList.Remove(wheelOfLootElement);
    }
}

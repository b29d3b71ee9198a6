/*
 * Animates a vertical strip of item icons above a looted object, ends on a frame where a slot
 * crosses the middle, then fades out and hands the loot to the inventory. InitWheel builds
 * _allItemsIconList from the lootable items plus the looted item. CreateWheelObjects then spawns
 * NumberOfImage ItemDisplayedInWheel slots, which Update moves along a looping track each frame. A
 * slot that wraps past the end of a lap takes the next icon from the list; this counts passes in
 * _wheelSpinCounter and lengthens the lap time through AdjustWheelSpeed or AdjustWheelSpeedNew.
 * Update then walks Spinning, Flashing, Fading and None, sends the inventory update once and
 * finally reports to WheelOfLootManager.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public class WheelOfLoot : MonoBehaviour {
    /// <summary>
    /// One slot of the wheel, wrapping a prefab instance whose UIContainer has ItemIcon, ItemRarity
    /// and ItemGlow label children. Its place on the track comes only from _timeUpdated divided by
    /// the lap duration given on each call, so the wheel changes speed by rescaling that time
    /// rather than by moving the slot.
    /// </summary>
    public class ItemDisplayedInWheel {
        bool            _isLootedObject;

        float           _timeUpdated;
        /// <summary>
        /// posModifier from the previous UpdateItem, kept to spot the frame on which the slot moves
        /// from above 0.5 to below it.
        /// </summary>
        float           _lastUpdatePosModifier;
        /// <summary>
        /// On the frame the slot crosses the middle this holds the crossing time minus the current
        /// time, which is at most zero; on other frames it is 0. Update reads it to stop the wheel.
        /// </summary>
        float           _passedMiddleOfWheelTime;
        float           _flashMeCurrentTime;

        GameObject      _gameObject;
        UIContainer     _mainContainer;
        UILabel         _icon;
        UILabel         _rarity;
        UILabel         _glow;
        Vector2         _iconFullSize;
        Vector2         _rarityFullSize;
        Vector2         _glowFullSize;

        /// <summary>
        /// Looks up the three child labels by name, stores their prefab sizes as the full size
        /// shown at the middle of the wheel, and sizes the container to fit them.
        /// </summary>
        public ItemDisplayedInWheel(GameObject gameObject, float creationTime, float currentTimeForOneWheelSpin, float initialTimeForOneWheelSpin) {
            _gameObject = gameObject;
            if (gameObject != null) {
                _mainContainer = gameObject.GetComponent<UIContainer>();
                _icon = gameObject.transform.FindChild("ItemIcon").GetComponent<UILabel>();
                _iconFullSize = new Vector2(_icon.RenderWindow.WindowParams.width, _icon.RenderWindow.WindowParams.height);
                _rarity = gameObject.transform.FindChild("ItemRarity").GetComponent<UILabel>();
                _rarityFullSize = new Vector2(_rarity.RenderWindow.WindowParams.width, _rarity.RenderWindow.WindowParams.height);
                _glow = gameObject.transform.FindChild("ItemGlow").GetComponent<UILabel>();
                _glowFullSize = new Vector2(_glow.RenderWindow.WindowParams.width, _glow.RenderWindow.WindowParams.height);

                // The width is twice the larger half-width needed on either side of the icon
                // centre: half the glow, or half the icon plus the rarity badge placed to its
                // left. For example, icon 40, rarity 20 and glow 60 give max(30, 40) * 2 = 80,
                // which keeps the icon centred.
                _mainContainer.RenderWindow.WindowParams.width = Mathf.Max(_glowFullSize.x / 2, (_iconFullSize.x / 2) + _rarityFullSize.x) * 2;
                _mainContainer.RenderWindow.WindowParams.height = Mathf.Max(Mathf.Max(_glowFullSize.y, _rarityFullSize.y), _iconFullSize.y);

                // Slots are created with negative times (-i * TimeDelayBetweenObject), so each
                // stays hidden until its delay has passed; the rescale below converts that time
                // from the initial lap duration to the current one and keeps its phase.
                _timeUpdated = creationTime;
                AdjustWheelSpinSpeed(currentTimeForOneWheelSpin, initialTimeForOneWheelSpin);
            }
        }

        public void InitNewItem(Texture2D iconTexture, Texture2D rarityTexture, bool isLootedObject) {
            _icon.ChangeNormalBackground(iconTexture);
            _rarity.ChangeNormalBackground(rarityTexture);
            _isLootedObject = isLootedObject;
            // Cleared so a recycled slot does not keep a middle crossing reported for its previous
            // item.
            _passedMiddleOfWheelTime = 0.0f;
        }

        /// <summary>
        /// Advances the slot by timePassed, then places, fades and scales it for its phase on the
        /// current lap. Returns true only when the slot has just completed a lap, which tells
        /// Update to give it the next icon.
        /// </summary>
        public bool UpdateItem(float timePassed, float timeForOneWheelSpin, float wheelRealHeight, float itemOffset) {
            float lastTimeUpdated = _timeUpdated;
            _timeUpdated += timePassed;

            // Before its start time the slot is invisible and can never report a wrap.
            if (_timeUpdated <= 0.0f) {
                SetAlpha(0.0f);
                return false;
            }

            // Whole laps completed before and after this step; a change between them means the
            // slot wrapped.
            int oldCircle = (int)(lastTimeUpdated / timeForOneWheelSpin);
            int newCircle = (int)(_timeUpdated / timeForOneWheelSpin);
            // posModifier runs from 1 down to 0 over each lap. With a 0.5 s lap and time 1.2 s,
            // newCircle is 2 and posModifier is 1 - (2.4 - 2) = 0.6.
            float posModifier = 1.0f - ((_timeUpdated / timeForOneWheelSpin) - newCircle);

            // Maps the 0 to 1 factor onto the full wheel height and shifts it by the offset that
            // centres the visible part. With heights 200 and 120 the offset is 40, so the slot
            // centre runs from 160 down to -40.
            SetPosY(posModifier * wheelRealHeight - itemOffset);
            AdjustCenter();

            // The middle is phase 0.5, reached at time lap * (newCircle + 0.5); subtracting the
            // current time gives how far back the crossing happened.
            if (posModifier < 0.5f && _lastUpdatePosModifier > 0.5f) {
                _passedMiddleOfWheelTime = (timeForOneWheelSpin * (0.5f + newCircle)) - _timeUpdated;
            } else {
                _passedMiddleOfWheelTime = 0.0f;
            }
            _lastUpdatePosModifier = posModifier;

            // Turns the position into a triangle that is 1 at the middle and 0 at both ends, used
            // for both alpha and scale: a factor of 0.75 gives 1 - 0.25 * 2 = 0.5.
            posModifier = 1.0f - Mathf.Abs(posModifier - 0.5f) * 2;
            SetAlpha(posModifier);
            AdjustSize(posModifier);

            return newCircle > oldCircle;
        }

        public void SetAlpha(float alpha) {
            _mainContainer.SetAlpha(alpha);
        }

        public void Destroy() {
            GameObject.Destroy(_gameObject);
        }

        public void Enable() {
            _mainContainer.SetEnableUI(true);
            _mainContainer.SetDisplay(true);
        }

        public bool IsLootedObject() {
            return _isLootedObject;
        }

        public float GetAlpha() {
            return _mainContainer.GetAlpha();
        }

        public float GetWidth() {
            return _mainContainer.RenderWindow.WindowParams.width;
        }

        public float GetHeight() {
            return _mainContainer.RenderWindow.WindowParams.height;
        }

        public float GetJustPassedMiddleTimeDelay() {
            return _passedMiddleOfWheelTime;
        }

        /// <summary>
        /// Blinks the glow. PingPong over 0.1 s moves the blend factor from 0 to 1 and back, so the
        /// glow goes from the container's current alpha to transparent and back every 0.2 s. The
        /// timer is per slot and only advances while this is called.
        /// </summary>
        public void FlashMe(float deltaTime) {
            _flashMeCurrentTime += deltaTime;
            float flashPhasePingPong = Mathf.PingPong(_flashMeCurrentTime, 0.1f) / 0.1f;
            _glow.SetColor(Color.Lerp(new Color(1, 1, 1, GetAlpha()), new Color(1, 1, 1, 0), flashPhasePingPong));
        }

        public void SetPosY(float pos) {
            // Sets y so that pos is the vertical centre of the container rather than its top edge.
            _mainContainer.RenderWindow.WindowParams.y = pos - (_mainContainer.RenderWindow.WindowParams.height / 2); 
        }

        /// <summary>
        /// Centres all three labels vertically in the container, centres the icon horizontally,
        /// centres the glow on the icon and puts the rarity badge flush against the icon's left
        /// edge, matching the width chosen in the constructor.
        /// </summary>
        public void AdjustCenter() {
            _icon.RenderWindow.WindowParams.y = (_mainContainer.RenderWindow.WindowParams.height - _icon.RenderWindow.WindowParams.height) / 2;
            _rarity.RenderWindow.WindowParams.y = (_mainContainer.RenderWindow.WindowParams.height - _rarity.RenderWindow.WindowParams.height) / 2;
            _glow.RenderWindow.WindowParams.y = (_mainContainer.RenderWindow.WindowParams.height - _glow.RenderWindow.WindowParams.height) / 2;

            _icon.RenderWindow.WindowParams.x = (_mainContainer.RenderWindow.WindowParams.width - _icon.RenderWindow.WindowParams.width) / 2;

            _glow.RenderWindow.WindowParams.x = _icon.RenderWindow.WindowParams.x - (_glow.RenderWindow.WindowParams.width - _icon.RenderWindow.WindowParams.width) / 2;
            _rarity.RenderWindow.WindowParams.x = _icon.RenderWindow.WindowParams.x - _rarity.RenderWindow.WindowParams.width;
        }

        /// <summary>
        /// Scales all three labels from their full prefab sizes: 1 at the middle of the wheel, 0 at
        /// the ends.
        /// </summary>
        public void AdjustSize(float modifier) {
            _icon.RenderWindow.WindowParams.width = modifier * _iconFullSize.x;
            _icon.RenderWindow.WindowParams.height = modifier * _iconFullSize.y;

            _rarity.RenderWindow.WindowParams.width = modifier * _rarityFullSize.x;
            _rarity.RenderWindow.WindowParams.height = modifier * _rarityFullSize.y;

            _glow.RenderWindow.WindowParams.width = modifier * _glowFullSize.x;
            _glow.RenderWindow.WindowParams.height = modifier * _glowFullSize.y;
        }

        /// <summary>
        /// Keeps the slot's phase when the lap duration changes by scaling its time by new/old.
        /// Time 1.0 at a 0.5 s lap is phase 2, and a new 0.6 s lap gives time 1.2, still phase 2.
        /// Without it, a speed change would make every slot jump.
        /// </summary>
        public void AdjustWheelSpinSpeed(float newWheelSpinTime, float oldWheelSpinTime) {
            _timeUpdated = newWheelSpinTime * _timeUpdated / oldWheelSpinTime;
        }
    }

    /// <summary>
    /// Number of slots spawned; together with TimeDelayBetweenObject it sets the starting lap time.
    /// </summary>
    public int NumberOfImage = 5;
    /// <summary>
    /// Cap on distinct prefabs taken from the lootable items; InitWheel overwrites it with 8 before
    /// use.
    /// </summary>
    public int MaxNbOfItemInWheel = 15;
    /// <summary>
    /// InitWheel picks the number of passes through the icon list needed before the wheel may stop
    /// from between these two; MinNbOfWheelSpins also sets _itemsSeenTotal.
    /// </summary>
    public float MinNbOfWheelSpins = 2;
    public float MaxNbOfWheelSpins = 2;
    public float TimeDelayBetweenObject = 0.1f;
    /// <summary>
    /// Full track length in UI units; the part drawn is WheelVisibleHeight, centred inside it by
    /// _wheelItemOffset.
    /// </summary>
    public float WheelRealHeight = 200;
    public float WheelVisibleHeight = 120;
    /// <summary>
    /// Seconds for a slot to fade from full alpha to zero in the Flashing and Fading states.
    /// </summary>
    public float ItemsEndFadingTime = 1.0f;
    /// <summary>
    /// These two tune the slow-down in spin mode 0 and are overwritten in InitWheel.
    /// </summary>
    public float SlowDownRatioByWheelSpin = 1.0f;
    public float MinTimeForOneWheelSpin = 2.2f;
    public GameObject WheelOfLootItemPrefab;
    public Vector2 WheelPositionOffset;

    /// <summary>
    /// Mode 0 stops on the looted item after enough passes. Mode 1, set by FastWheelCheat, counts
    /// items instead and eases the lap time toward _finalSpeed.
    /// </summary>
    int _spinMode;
    /// <summary>
    /// In mode 1, how many items before _itemsSeenTotal the easing starts.
    /// </summary>
    int _itemDistanceToSlow = 3;
    /// <summary>
    /// Number of icons assigned to slots so far, including the initial ones.
    /// </summary>
    int _itemsSeen;
    /// <summary>
    /// Target item count for spin mode 1; the wheel may stop once _itemsSeen reaches it plus 3.
    /// </summary>
    int _itemsSeenTotal;
    int _itemsLootedSlot = -1;
    /// <summary>
    /// Lap duration in seconds that mode 1 eases toward.
    /// </summary>
    float _finalSpeed = 1.5f;
    int _maxItemsSeenTotal = 30;

    UIContainer _mainContainer;

    enum WheelState {
        None,
        Spinning,
        Flashing,
        Fading
    }
    WheelState _currentState;

    const float WHEEL_SPIN_EMERGENCY_STOP = 2.0f;
    /// <summary>
    /// Counts passes through _allItemsIconList, not laps of a slot; GetNextIconToDisplayIndex
    /// increments it when the index wraps.
    /// </summary>
    int _wheelSpinCounter;
    float _nbOfWheelSpinsNeeded;

    float _wheelItemOffset;
    float _currentTimeForOneWheelSpin;
    float _defaultTimeForOneWheelSpin;

    /// <summary>
    /// Starts at -1 so that the first call returns 0 without counting a pass.
    /// </summary>
    int _nextIconToDisplayIndex = -1;

    List<KeyValuePair<Texture2D , ItemDescription>> _allItemsIconList = new List<KeyValuePair<Texture2D, ItemDescription>>();
    List<ItemDisplayedInWheel> _itemDisplayedList = new List<ItemDisplayedInWheel>();

    /// <summary>
    /// Guards SendInventoryUpdateCB so the inventory update is sent once per wheel.
    /// </summary>
    bool _inventoryCBSent;
    bool _animPlayed;
    /// <summary>
    /// False until the first Update has shown the container.
    /// </summary>
    bool _enableWheelDisplay;

    int _wheelSlowDownPoint = 5;

    WheelOfLootManager.WheelOfLootListElement _wheelOfLootListElement;

    /// <summary>
    /// Multiplies the pass thresholds; the fast cheat sets it to 2.
    /// </summary>
    float _wheelSpinAdjustment = 1.0f;

    /// <summary>
    /// Prepares and starts the wheel for one queued element; WheelOfLootManager calls it right
    /// after instantiating the wheel. With invalid input, or a single lootable item, it skips the
    /// animation, sends the inventory update and reports done at once.
    /// </summary>
    public void InitWheel(WheelOfLootManager.WheelOfLootListElement wheelOfLootListElement) {

        // These overrides replace whatever values the fields held before InitWheel.
        MaxNbOfItemInWheel = 8;
        SlowDownRatioByWheelSpin = 0.55f;
        MinTimeForOneWheelSpin = 1.0f;

        _wheelOfLootListElement = wheelOfLootListElement;

        GameFlow.OnLoadLevel += OnLoadLevel;

        if (_wheelOfLootListElement.ItemsLooted != null && _wheelOfLootListElement.ItemsLooted.Count > 0 && _wheelOfLootListElement.ItemsLooted[0] != null && _wheelOfLootListElement.ItemsLooted[0].ItemDescription != null &&
            _wheelOfLootListElement.LootableItems != null && _wheelOfLootListElement.LootableItems.Count > 0) {
            if (_wheelOfLootListElement.LootableItems.Count > 1) { // only display the wheel if more than 1 item.

                UIUtilities.Shuffle<ItemDescription>(_wheelOfLootListElement.LootableItems);

                for (int i = 0; i < _wheelOfLootListElement.LootableItems.Count; i++) {
                    if (_wheelOfLootListElement.LootableItems[i].ItemName.Equals(_wheelOfLootListElement.ItemsLooted[0].ItemDescription.ItemName)) {
                        _itemsLootedSlot = i;
                        break;
                    } 
                }

                if (_wheelOfLootListElement.ItemsLooted.Count > 1) {
                    Debug.LogWarning("WARNING : WheelOfLoot.cs : The list of item looted by the player passed to the wheel of loot has more that 1 item inside. Only the first element in the list will be taken into consideration.");
                }


                // The fast cheat switches to spin mode 1 and doubles every pass threshold through
                // _wheelSpinAdjustment.
                if (GameFlow.HUDWindow.WheelOfLootManager.FastWheelCheat == 1) { // cheat
                    _spinMode = 1;
                    _wheelSpinAdjustment = 2.0f;
                }
                

                _mainContainer = GetComponent<UIContainer>();

                _nextIconToDisplayIndex = -1;
                _currentState = WheelState.None; 
                _wheelSpinCounter = 0;
                // Half the hidden part of the track: 200 real and 120 visible give 40.
                _wheelItemOffset = (WheelRealHeight - WheelVisibleHeight) / 2;

                _inventoryCBSent = false;
                _animPlayed = false;

                // Random.value lies in [0, 1], so the count falls between the min and max; with
                // the defaults both are 2.
                _nbOfWheelSpinsNeeded = MinNbOfWheelSpins + ((MaxNbOfWheelSpins - MinNbOfWheelSpins) * UnityEngine.Random.value);
                // One slot starts every TimeDelayBetweenObject seconds, so a lap of delay * slots
                // spaces them evenly: 0.1 * 5 = 0.5 s.
                _defaultTimeForOneWheelSpin = TimeDelayBetweenObject * NumberOfImage;
                _currentTimeForOneWheelSpin = _defaultTimeForOneWheelSpin;

                foreach (var item in _itemDisplayedList) { // Destroy only existing ones in prevision of wheels dependancy bug fix
                    item.Destroy();
                }
                _itemDisplayedList.Clear();

                _allItemsIconList.Clear();

                bool foundLootedItemInWheelItems = false;
                List<string> prefabsUsed = new List<string>();
                // Takes at most MaxNbOfItemInWheel lootable items with distinct PrefabName values,
                // noting whether the looted item is among them.
                foreach (ItemDescription itemDescr in _wheelOfLootListElement.LootableItems) { // fill the lootable item info list

                    bool skip = itemDescr != null && prefabsUsed.Contains(itemDescr.PrefabName);

                    if (_wheelOfLootListElement.LootableItems != null && !skip) {

                        if (itemDescr.ItemId == _wheelOfLootListElement.ItemsLooted[0].ItemDescription.ItemId) {
                            foundLootedItemInWheelItems = true;
                        }
                        prefabsUsed.Add(itemDescr.PrefabName);

                        AddItemIconInfo(itemDescr);

                        if (prefabsUsed.Count >= MaxNbOfItemInWheel) {
                            break;
                        }
                    }
                }

                // The int overload excludes the upper bound, so the looted item goes to index 0 or
                // 1.
                int insertLootedObjectAt = Random.Range(0, 2);

                // Set to the count of distinct prefabs taken, before the looted item is inserted.
                _itemsLootedSlot = prefabsUsed.Count;

                // When the looted item was already taken, delete makes InsertItemIconInfo first
                // remove an entry equal to the new pair.
                InsertItemIconInfo(insertLootedObjectAt, _wheelOfLootListElement.ItemsLooted[0].ItemDescription, foundLootedItemInWheelItems); // insert the correct looted item in the list
                // Example: 6 prefabs taken, with the looted item not among them, gives 7 entries
                // and slot 6, so 2 * 7 + 6 = 20 items.
                _itemsSeenTotal = ((int)MinNbOfWheelSpins * _allItemsIconList.Count) + _itemsLootedSlot;

                // Drops one pass from a long run: with MinNbOfWheelSpins 3, 9 entries and slot 8,
                // 35 becomes 26.
                if (_itemsSeenTotal >= _maxItemsSeenTotal) {
                    _itemsSeenTotal -= _allItemsIconList.Count;
                }
            
                CreateWheelObjects();

                // CreateWheelObjects has just filled _itemDisplayedList, so slot 0 exists; every
                // slot gets its width from the same prefab sizes.
                _mainContainer.RenderWindow.WindowParams.width = _itemDisplayedList[0].GetWidth();
                _mainContainer.RenderWindow.WindowParams.height = WheelVisibleHeight;

                _currentState = WheelState.Spinning;
            } else {

                SendInventoryUpdateCB();
                GameFlow.HUDWindow.WheelOfLootManager.WheelOfLootDone(_wheelOfLootListElement);
            }
        } else {
            Debug.LogWarning("WARNING : WheelOfLoot.cs : One of the parameters to init the wheel of loot was incorrect, the wheel of loot will not be displayed.");
            SendInventoryUpdateCB();
            GameFlow.HUDWindow.WheelOfLootManager.WheelOfLootDone(_wheelOfLootListElement);
        }
    }

    void SendInventoryUpdateCB() {  // if any error occur, we don't want the game to stay stuck, so we call this method in order to send the CB ASAP.
        if (!_inventoryCBSent) {
            _inventoryCBSent = true;
            GameGlobals.InventoryHandlerInfo.OnInventoryUpdate(
                _wheelOfLootListElement.ItemsLooted, // newItems
                new List<Item>(), // updateItems
                false); // autoequip
        }        
    }

    void OnLoadLevel(string levelName) {    // Needed so that if we are changing level while the wheel is open, the items do not stay in limbo, as the inventory update event is not raised when changing level.
        GameFlow.OnLoadLevel -= OnLoadLevel;
        SendInventoryUpdateCB();
    }

    /// <summary>
    /// Unsubscribes so a wheel destroyed by the manager is no longer called on level load.
    /// </summary>
    void OnDisable() {
        GameFlow.OnLoadLevel -= OnLoadLevel;
    }

    /// <summary>
    /// The pair is added even when the icon bank returns null; only a warning is logged.
    /// </summary>
    void AddItemIconInfo(ItemDescription itemDescription) {

        Texture2D iconTexture = GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName);

        _allItemsIconList.Add(new KeyValuePair<Texture2D, ItemDescription>(iconTexture, itemDescription));

        if (iconTexture == null) {
            Debug.LogWarning("WARNING : WheelOfLoot.cs : Trying to add an item to the wheel of loot that does not have a valid icon in the icon bank. Item prafab name is: " + itemDescription.PrefabName);
        }
    }

    /// <summary>
    /// With delete set, first removes an entry equal to the new pair, then inserts at index.
    /// </summary>
    void InsertItemIconInfo(int index, ItemDescription itemDescription, bool delete) {

        Texture2D iconTexture = GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName);

        if (delete) {
            _allItemsIconList.Remove(new KeyValuePair<Texture2D, ItemDescription>(iconTexture, itemDescription));
        }
        _allItemsIconList.Insert(index, new KeyValuePair<Texture2D, ItemDescription>(iconTexture, itemDescription));

        if (iconTexture == null) {
            Debug.LogWarning("WARNING : WheelOfLoot.cs : Trying to add an item to the wheel of loot that does not have a valid icon in the icon bank. Item prafab name is: " + itemDescription.PrefabName);
        }
    }

    /// <summary>
    /// Cycles through _allItemsIconList; each wrap back to 0 is one pass and increments
    /// _wheelSpinCounter.
    /// </summary>
    int GetNextIconToDisplayIndex() {
        _nextIconToDisplayIndex++;
        if (_nextIconToDisplayIndex >= _allItemsIconList.Count) {
            _nextIconToDisplayIndex = 0;
            _wheelSpinCounter++;
        }
        return _nextIconToDisplayIndex;
    }

    /// <summary>
    /// Runs the state machine each frame; states only move forward from Spinning to Flashing to
    /// Fading to None.
    /// </summary>
    void Update() {
        if (!_enableWheelDisplay) { // wheel was disabled at start so no waiting time when loading.
            _mainContainer.SetEnableUI(true);
            _mainContainer.SetDisplay(true);
            _enableWheelDisplay = true;
        }

        if (_currentState != WheelState.None) {
            UpdateOnScreenPosition();
        }

        switch (_currentState) {
            case WheelState.Spinning:
                // Forces an end after two extra passes, or at once with the instant cheat;
                // _animPlayed is set so the emote and sounds are skipped.
                if (_wheelSpinCounter >= (_nbOfWheelSpinsNeeded + WHEEL_SPIN_EMERGENCY_STOP) * _wheelSpinAdjustment || GameFlow.HUDWindow.WheelOfLootManager.InstantWheelCheat) { // skip wheel mechanic, emergency stop
                    if (Debug.isDebugBuild) {
                        Debug.Log("Spin skipped");
                    }
                    _animPlayed = true;
                    _currentState = WheelState.Flashing;
                } else {
                    // Caps each step at 1/60 s, so a long frame advances the wheel by at most that
                    // much and the spin runs slower than real time on slow frames.
                    float timeElapsed = Mathf.Min(Time.deltaTime, 1 / 60.0f); //to avoid lost image at start

                    for (int i = 0; i < _itemDisplayedList.Count; i++) {

                        // A wrapped slot rattles and takes the next icon, which also counts the
                        // item and may slow the wheel.
                        if (_itemDisplayedList[i].UpdateItem(timeElapsed, _currentTimeForOneWheelSpin, WheelRealHeight, _wheelItemOffset)) {

                            GameFlow.HUDWindow.PlayUISound("WheelOfLootRattle");

                            InitializeNextWheelItem(i);
                        }
                        
                        // Mode 0 stops on the frame the slot holding the looted item crosses the
                        // middle, but only after the required passes.
                        if (_spinMode == 0 && _wheelSpinCounter >= _nbOfWheelSpinsNeeded * _wheelSpinAdjustment) {

                            if (_itemDisplayedList[i].IsLootedObject()) {
                                if (_itemDisplayedList[i].GetJustPassedMiddleTimeDelay() != 0) {
                                    _currentState = WheelState.Flashing;
                                }
                            }
                        } else if (_spinMode == 1) {
                            // Mode 1 stops on the first middle crossing of any slot once
                            // _itemsSeenTotal + 3 items have been assigned.
                            if (_itemsSeen >= _itemsSeenTotal + 3) {
                                if (_itemDisplayedList[i].GetJustPassedMiddleTimeDelay() != 0) {
                                    _currentState = WheelState.Flashing;
                                }
                            }
                        }


                    }

                    _mainContainer.UpdateChilds();
                }

                break;
            case WheelState.Flashing:
                // On entering this state, plays the emote with reward music once, or a sound when
                // there is no emote.
                if (!_animPlayed) {

                    _animPlayed = true;

                    if (!string.IsNullOrEmpty(_wheelOfLootListElement.Emote)) {
                        GameFlow.StateActEmote.SetEmoteChosen(_wheelOfLootListElement.Emote, 0.5f);
                        if (GameFlow.MusicController != null) {
                            GameFlow.MusicController.PlayEventMusic("MU_Reward", MusicDefines.PlayingPriority.Lowest);
                        }
                    } else {
                        GameFlow.HUDWindow.PlayUISound("OnQuestCompleted"); // if we don't have an anim, play a buzzer sound
                    }
                }

                // Stays true only while every other slot has faded to zero; the looted slot never
                // blocks it.
                bool fadeAll = true;

                for (int i = 0; i < _itemDisplayedList.Count; i++) {

                    if (_itemDisplayedList[i].IsLootedObject()) {
                        _itemDisplayedList[i].FlashMe(Time.deltaTime);
                    } else {
                        // Linear fade: each frame removes deltaTime / ItemsEndFadingTime, so with
                        // 1 s a slot at full alpha is gone after 1 s.
                        float remainingAlphaToLose = _itemDisplayedList[i].GetAlpha() - Time.deltaTime / ItemsEndFadingTime;
                        _itemDisplayedList[i].SetAlpha(remainingAlphaToLose);
                        fadeAll = fadeAll && remainingAlphaToLose <= 0;
                    }

                }

                if (fadeAll) {
                    _currentState = WheelState.Fading;
                }

                break;
            case WheelState.Fading:
                // Sent as the last fade starts; the guard makes calls on later frames do nothing.
                SendInventoryUpdateCB();
                for (int i = 0; i < _itemDisplayedList.Count; i++) {

                    if (_itemDisplayedList[i].IsLootedObject()) {

                        float remainingAlphaToLose = _itemDisplayedList[i].GetAlpha() - Time.deltaTime / ItemsEndFadingTime;
                        _itemDisplayedList[i].SetAlpha(remainingAlphaToLose);
                        _itemDisplayedList[i].FlashMe(Time.deltaTime);
                        // The looted slot's fade sets how long this state lasts.
                        if (remainingAlphaToLose <= 0) {
                            _currentState = WheelState.None;
                        }
                    }

                }

                break;
            case WheelState.None:

                // Called on each frame spent in None; WheelOfLootManager destroys this wheel in
                // response.
                GameFlow.HUDWindow.WheelOfLootManager.WheelOfLootDone(_wheelOfLootListElement);

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Places the wheel above the looted object's screen position: centred horizontally, raised by
    /// WheelRealHeight and shifted by WheelPositionOffset.
    /// </summary>
    void UpdateOnScreenPosition() {

        Vector3 onScreenObjectPos = UIUtilities.CalculateScreenPosition(_wheelOfLootListElement.ObjectPosition, Vector3.zero);

        onScreenObjectPos.x -= _mainContainer.RenderWindow.WindowParams.width / 2;
        onScreenObjectPos.x += WheelPositionOffset.x;

        onScreenObjectPos.y -= WheelRealHeight;
        onScreenObjectPos.y += WheelPositionOffset.y;

        // Clamps so the whole container stays inside an 800 by 600 area.
        Vector2 onScreenPos = new Vector2(
            Mathf.Clamp(onScreenObjectPos.x, 0.0f, 800.0f - _mainContainer.RenderWindow.WindowParams.width),
            Mathf.Clamp(onScreenObjectPos.y, 0.0f, 600.0f - _mainContainer.RenderWindow.WindowParams.height));
        
        _mainContainer.SetPosition(onScreenPos);
    }

    /// <summary>
    /// Mode 1 slow-down, run as new items are assigned near the end of the run; moves the lap time
    /// toward _finalSpeed.
    /// </summary>
    void AdjustWheelSpeedNew() {

        // Items still to come before the wheel may stop.
        int itemsIWantToSee = _itemsSeenTotal + 3 - _itemsSeen;

        // Eases only from _itemsSeenTotal - _itemDistanceToSlow on; calls made from
        // _itemsSeenTotal - 5 before that leave the speed unchanged.
        if (_itemsSeen >= _itemsSeenTotal - _itemDistanceToSlow) {     
            float oldWheelSpinTime = _currentTimeForOneWheelSpin;

            if (itemsIWantToSee != 0) {
                // Closes 1/n of the gap on each item, so the lap reaches _finalSpeed when one item
                // is left. A 0.5 s lap with 6 items left becomes 0.5 + 1.0 / 6 ≈ 0.667.
                _currentTimeForOneWheelSpin += (_finalSpeed - _currentTimeForOneWheelSpin) / itemsIWantToSee;
            } else {
                _currentTimeForOneWheelSpin = _finalSpeed;
            }
            

            // Rescales every slot so positions do not jump with the new lap time.
            for (int i = 0; i < _itemDisplayedList.Count; i++) {
                _itemDisplayedList[i].AdjustWheelSpinSpeed(_currentTimeForOneWheelSpin, oldWheelSpinTime);
            }
        }
    }

    /// <summary>
    /// Mode 0 slow-down: after the first pass, each new item lengthens the lap until it reaches
    /// MinTimeForOneWheelSpin.
    /// </summary>
    void AdjustWheelSpeed() {
        if (_wheelSpinCounter >= 1 * _wheelSpinAdjustment && _currentTimeForOneWheelSpin < MinTimeForOneWheelSpin) {
            float oldWheelSpinTime = _currentTimeForOneWheelSpin;

            // Grows by ratio / entries per item, roughly a factor of e^ratio per full pass. A 0.5
            // s lap with ratio 0.55 and 8 entries gives 0.5 + 0.275 / 8 ≈ 0.534. The last step can
            // go past the minimum.
            _currentTimeForOneWheelSpin += (_currentTimeForOneWheelSpin * SlowDownRatioByWheelSpin) / _allItemsIconList.Count;

            for (int i = 0; i < _itemDisplayedList.Count; i++) {
                _itemDisplayedList[i].AdjustWheelSpinSpeed(_currentTimeForOneWheelSpin, oldWheelSpinTime);
            }
        }
    }

    /// <summary>
    /// InitWheel has just cleared the list, so this creates NumberOfImage slots.
    /// </summary>
    void CreateWheelObjects() {
        if (_itemDisplayedList.Count < NumberOfImage) {
            for (int i = 0; i < NumberOfImage; i++) {
                GameObject myGameObject = GameObject.Instantiate(WheelOfLootItemPrefab) as GameObject;
                myGameObject.name = "LootIcon_" + i;
                myGameObject.transform.parent = _mainContainer.transform;

                // Slot i starts at -i * TimeDelayBetweenObject; current and default lap times are
                // equal here, so no rescale happens.
                _itemDisplayedList.Add(new ItemDisplayedInWheel(myGameObject, -i * TimeDelayBetweenObject, _currentTimeForOneWheelSpin, _defaultTimeForOneWheelSpin));

                InitializeNextWheelItem(i);
                _itemDisplayedList[i].Enable();
            }
        }
    }

    /// <summary>
    /// Gives a slot the next icon, its rarity background and whether it is the looted item (matched
    /// by ItemId), then applies the slow-down for the current mode and counts the item.
    /// </summary>
    void InitializeNextWheelItem(int objectIndex) {
        int nextItemIndex = GetNextIconToDisplayIndex();

        _itemDisplayedList[objectIndex].InitNewItem(_allItemsIconList[nextItemIndex].Key, 
                                                    GameFlow.HUDWindow.ItemRarityBackground[_allItemsIconList[nextItemIndex].Value.RarityId -1] /*start at 1: Common*/,
                                                    (_wheelOfLootListElement.ItemsLooted[0].ItemDescription.ItemId == _allItemsIconList[nextItemIndex].Value.ItemId));

        // The slow-down runs before _itemsSeen is incremented, so it sees the count without this
        // item.
        if (_spinMode == 1 && _itemsSeen >= _itemsSeenTotal - 5) {
            AdjustWheelSpeedNew();
        } else if (_spinMode == 0) {
            AdjustWheelSpeed();
        }

        _itemsSeen++;
    }
}

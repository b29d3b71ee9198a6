/*
 * Builds an avatar's look from downloaded prefabs. It first loads a table of default body part
 * names. Each customization request then loads the ten equipment slots plus any needed legs,
 * torso, hair and head parts, and instantiates each part as it arrives. Update polls the counters
 * _bodyPartNeeded and _nbSetEquipments and the _bodyParts list, and once everything has arrived it
 * hands the parts and the fur, skin and hair colors to the SkinnedMeshCombiner. PostCombineNewMesh
 * ends each build by destroying the parts, queuing a party snapshot and notifying a callback
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

[RequireComponent (typeof(SkinnedMeshCombiner))]
public class CustomAvatarLightController : MonoBehaviour
{
    public Transform ProjectileHandJoint = null;
    public Transform      LeftHandJoint = null;
    public Transform     RightHandJoint = null;
    public Transform RightThumbJoint = null;
    public Transform  LeftThumbJoint = null;
    public Transform CollectionJoint = null;
    public Transform   ChatBubbleJoint = null;

    public List<Transform> EquipmentJoints = new List<Transform>(); // Joint to parent equipment GameObjects to

    public Transform[] TailJoints = null; // Monkey tail joints for tail sensor behaviors

    private CharacterLightData _characterData = null;

    private ServerManager _serverManager = null;

    private List<GameObject>  _bodyParts = new List<GameObject>();
    /// <summary>
    /// Downloaded parts are instantiated at this point, 1000 units up, and stay there until
    /// PostCombineNewMesh destroys them.
    /// </summary>
    private Vector3  _bodyPartPos = new Vector3(0.0f, 1000.0f, 0.0f);
    /// <summary>
    /// Counts equipment slots that are settled: empty, missing asset info, or download handled.
    /// Update waits until it reaches 10.
    /// </summary>
    private int _nbSetEquipments = 0;
    private UIParty _uiParty = null;
    private bool _snapShotRequested = false;
    private GameObject _callbackObj = null;
    /// <summary>
    /// Table of default part names. It stays null until OnBodyPartDownloaded runs, and requests
    /// made before then are postponed.
    /// </summary>
    private BodyPart _bodyPartsDic;
    private bool _init = false;
    private bool _postponeCustomization = false;
    private bool _bCombiningMeshes = false;

    /// <summary>
    /// Raised when a body part download starts and when an equipment instance is added, so it
    /// equals _bodyParts.Count once every part has arrived.
    /// </summary>
    private int _bodyPartNeeded = 0;
    public GameObject Avatar;

    private List<string> _equipmentFX = new List<string>(); // Track which equipment has FX on it

    private delegate void PostCombineNewMeshDelegate();

    /// <summary>
    /// True from the moment Update starts a build until PostCombineNewMesh clears it; Update starts
    /// nothing new meanwhile.
    /// </summary>
    public bool IsBusy
    {
        get{ return _bCombiningMeshes; }
    }

    bool _reapplyColorTonic = false;
    public bool ReapplyColorTonic
    {
        get { return _reapplyColorTonic; }
        set { _reapplyColorTonic = value; }
    }

    bool _reapplyMorph = false;
    public bool ReapplyMorph
    {
        get { return _reapplyMorph; }
        set { _reapplyMorph = value; }
    }

    bool _bMorphingMeshes = false;
    public bool MorphMeshes {
        get { return _bMorphingMeshes; }
        set { _bMorphingMeshes = value; }
    }

    bool _bCombiningNoMeshes = false;
    /// <summary>
    /// When true, the next Update skips combining and goes straight to PostCombineNewMesh (see
    /// SetMorphization).
    /// </summary>
    public bool ReCombineNoMeshes {
        get {return _bCombiningNoMeshes;}
        set {_bCombiningNoMeshes = value;}
    }

    bool _applyMorph = false;

    public CharacterLightData CharacterData
    {
        get { return _characterData; }
    }

	// Use this for initialization
	void Start ()
    {
		transform.parent = RoomManager.GetMonkeysFolder().transform;
	}

    void Awake()
    {
        if(GameFlow.SceneData == null)
        {
            /* Are we in scene?
             * I'm guessing this was done to no crash when playing in scene with Debug: the scene is not started but we may want to see the monkey anyway!
             */
            return;
        }
        // Requests the "BodyPart" bundle; OnBodyPartDownloaded receives it.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnBodyPartDownloaded, null, "BodyPart", false);
    }

    private void OnBodyPartDownloaded(string prefabName, object data)
    {
        if (prefabName == "BodyPart")
        {
            /* Get the giant map in the scene!
             */
            GameObject bodyPart =  GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("BodyPart") as GameObject;
            _bodyPartsDic = bodyPart.GetComponent<BodyPart>(); // Get the list of individual body part
            Init();
        }
    }

    void Init()
    {
        _serverManager = GameFlow.ServerManager;

        _uiParty = GameFlow.PartyManager;

        // With no server manager the default look for gender 0 is loaded at once.
        if (_serverManager == null)
        {
            SetDefaultCustomization(0);
        }
        if (Avatar != null)
        {
            // Example: an Avatar named "Player#7" gives "MonkeyVisual#7", and if the Avatar name
            // also contains "SA" the result is "SA#MonkeyVisual#7". The check idx > 0 ignores a
            // '#' in first position.
            int idx = Avatar.name.IndexOf("#");
            if (idx > 0)
            {
                name = "MonkeyVisual" + Avatar.name.Substring(idx);

                if (Avatar.name.Contains("SA"))
                {
                    name = "SA#" + name;
                }
                else if (Avatar.name.Contains("MA"))
                {
                    name = "MA#" + name;
                }

            }
        }
        // Update does nothing until this flag is set.
        _init = true;
    }

    // Update is called once per frame
    void Update ()
    {
        // Morph path: the counters are reset and the busy flag is set, then MorphNewMesh finishes
        // the request without running the combiner.
        if (_init && _bCombiningNoMeshes)
        {
            _nbSetEquipments = 0;
            _bodyPartNeeded = 0;
            _bCombiningMeshes = true;
            MorphNewMesh();
            _bCombiningNoMeshes = false;
        }
        else if(_init && !_bCombiningMeshes)
        {
            // Replays a request that arrived before the part table was loaded, using the stored
            // character data and snapshot flag.
            if(_postponeCustomization && _bodyPartsDic != null)
            {
                _postponeCustomization = false;
                SetCustomization(_characterData, _snapShotRequested);
            }

            // An object whose name contains "RezFull" and that has no data yet takes the local
            // player's character from the global avatar table.
            if (GameFlow.InfoLevel != null && GameFlow.PlayerController != null && _characterData == null && name.Contains("RezFull"))
            {
                _characterData = GameGlobals.CharacterInfos.AvatarsInfos[GameFlow.PlayerController.CharacterName];
                SetCustomization(_characterData, false);
            }

            // A build starts only when every expected part is instantiated, at least one exists,
            // and all ten slots are settled. _bodyParts stays filled until PostCombineNewMesh, so
            // SetCustomization keeps refusing new requests during the combine.
            if (_bodyParts.Count == _bodyPartNeeded && _bodyParts.Count > 0 && _nbSetEquipments >= 10)
            {
                _nbSetEquipments = 0;
                _bodyPartNeeded = 0;
                _bCombiningMeshes = true;
                if (GameFlow.Manager != null && GameFlow.Manager.ProceedAvatarCombineMesh)
                {
                    StartCoroutine(CombineNewMesh());
                }
                else
                {
                    // With combining turned off, the caller is still notified, the busy flag
                    // cleared and _bodyParts released.
                    PostCombineNewMesh();
                }
            }
        }
    }

    public void SetDisplay(bool display)
    {
        // Shows or hides the first SkinnedMeshRenderer found on this object or its children.
        SkinnedMeshRenderer skinnedmesh = GetComponentInChildren<SkinnedMeshRenderer>();

        skinnedmesh.enabled = display;
    }

    public void ChangeColor(Color color, string textureType)
    {
        // Rebuilds through SetCustomization with the stored character data and snapshot flag.
        SetCustomization(_characterData, _snapShotRequested);
	}

    private SkinnedMeshCombiner.ColorParams PreCombineNewMesh(SkinnedMeshCombiner smc)
    {
        return PreCombineNewMesh(smc, false);
    }

    /// <summary>
    /// With bSkip true the combiner's Init is not called. The colors are white when there is no
    /// character data; otherwise they take the RGB of tonic fur, tonic skin and hair with alpha
    /// forced to 1. Every instantiated part is then queued on the combiner.
    /// </summary>
    private SkinnedMeshCombiner.ColorParams PreCombineNewMesh(SkinnedMeshCombiner smc, bool bSkip)
    {
        if(!bSkip)
            smc.Init();

        SkinnedMeshCombiner.ColorParams colors = new SkinnedMeshCombiner.ColorParams();

        if (_characterData == null)
        {
            colors.fur  = new Color(1.0f, 1.0f, 1.0f, 1.0f); // MORPH RELATED , but we don't want the additive
            colors.skin = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            colors.hair = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        else
        {
            colors.fur  = new Color(_characterData.Customization.GetColor(CustomDataProperties.Tonic_Fur).Red,  _characterData.Customization.GetColor(CustomDataProperties.Tonic_Fur).Green,  _characterData.Customization.GetColor(CustomDataProperties.Tonic_Fur).Blue,  1.0f); // MORPH RELATED , but we don't want the additive
            colors.skin = new Color(_characterData.Customization.GetColor(CustomDataProperties.Tonic_Skin).Red, _characterData.Customization.GetColor(CustomDataProperties.Tonic_Skin).Green, _characterData.Customization.GetColor(CustomDataProperties.Tonic_Skin).Blue, 1.0f);
            colors.hair = new Color(_characterData.Customization.GetColor(CustomDataProperties.Hair).Red, _characterData.Customization.GetColor(CustomDataProperties.Hair).Green, _characterData.Customization.GetColor(CustomDataProperties.Hair).Blue, 1.0f);
        }

        for (int idx = 0; idx < _bodyParts.Count; ++idx)
        {
            smc.AddItemToList(_bodyParts[idx]);
        }

        return (colors);
    }

    /// <summary>
    /// Finishes a morph request through the same cleanup as a combine, without merging meshes.
    /// </summary>
    private void MorphNewMesh()
    {
        PostCombineNewMesh();
    }

    IEnumerator CombineNewMesh()
    {
        SkinnedMeshCombiner smc = GetComponent<SkinnedMeshCombiner>();

        SkinnedMeshCombiner.ColorParams colors = PreCombineNewMesh(smc);
        CoroutineManager crm = GameFlow.CoroutineManagerFactory.GetManager(CoroutineManagerFactory.CoroutineType.CombineMesh);
        // The combine runs under the CombineMesh coroutine manager, and this waits for it.
        // Afterwards the color tonic and morph flags are raised so other code can reapply them,
        // and cleanup runs.
        yield return StartCoroutine(crm.ManageCoroutine(smc.CombineMeshes(colors), true));
        _reapplyColorTonic = true;
        _reapplyMorph = true;
        PostCombineNewMesh();
    }

    private GameObject morphState;

    /// <summary>
    /// Destroys the parts from the front until the list is empty. It then queues a snapshot under
    /// the character's name if one was requested, and sends OnCustomizationDone to the callback
    /// object, without error if it has no receiver. The busy flag is cleared last.
    /// </summary>
    private void PostCombineNewMesh()
    {
        while (_bodyParts.Count > 0)
        {
            Destroy(_bodyParts[0]);
            _bodyParts.RemoveAt(0);
        }
        if(_uiParty != null && _snapShotRequested)
        {
            _snapShotRequested = false;
            _uiParty.AddSnapShotRequest(_characterData.Name, gameObject);
        }

        if(_callbackObj != null)
        {
            _callbackObj.SendMessage("OnCustomizationDone", SendMessageOptions.DontRequireReceiver);
            _callbackObj = null;
        }
        _bCombiningMeshes = false;
    }

    private void RegisterAnimations()
    {
        // Hands this object's legacy animation component to its AnimationController, if one is
        // attached.
        AnimationController ctrl = GetComponent<AnimationController>();
        if(ctrl)
        {
            ctrl.RegisterAnimation(gameObject.animation);
        }
    }

	// Called after the user profile is loaded
	// to avoid having CustomAvatarAnimationController change animations
    // dynamically while the profile is loading
    public void Initialize()
    {
        RegisterAnimations();
    }

    /// <summary>
    /// Slot i waits i frames before its lookup, so the ten slot loads start spread over frames 0 to
    /// 9. A prefab with no asset info settles its slot at once and adds no part.
    /// </summary>
    IEnumerator AddItemEquip(string prefabName, int slot)
    {
        for (int i = 0; i < slot; ++i)
            yield return 0;

        AssetInfo ainfo = null;
        if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(prefabName, out ainfo))
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnEquipmentDownloadDone, slot, prefabName, false);
        }
        else
        {
            GameFlow.LogError("AddItemEquip: No AssetInfo for:" + prefabName);
            _nbSetEquipments++;
        }
    }

    void OnEquipmentDownloadDone(string prefabName, object data)
    {
        // data is the boxed slot index that AddItemEquip passed to the download.
        int i = (int)data;
        PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);

        if (prefabInfo != null)
        {
            AssetBundleDownload assetBundleDownload = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
            GameObject obj = assetBundleDownload.GetMainAsset() as GameObject;
            if (obj != null)
            {
                if (obj.GetComponent<ParticlesController>() != null)
                {
                    // Effects are merged when the equipment prefab has a ParticlesController, and
                    // either Avatar is not the local player or this object has its own controller.
                    // The target is this object's controller, otherwise the Avatar's. Each effect
                    // name not already present is paired with the slot's equipment joint and
                    // recorded in _equipmentFX, then the downloads of the equipment's effect
                    // prefabs are started.
                    if ((GameFlow.Player != null && Avatar != null && Avatar != GameFlow.Player) ||
                        (this.GetComponent<ParticlesController>() != null))
                    {
                        if(i < EquipmentJoints.Count)
                        {
                            ParticlesController pc = obj.GetComponent<ParticlesController>();

                            // Here there are 2 cases: This if for the other monkeys/avatar
                            // And the else is for component on itself, it's a fix because of the change I did in
                            // CustomAvatarLightController's awake.
                            ParticlesController objPC = this.GetComponent<ParticlesController>();

                            if(objPC == null)
                            {
                                objPC = Avatar.GetComponent<ParticlesController>();
                            }

                            if(pc.PrefabParticles.Count > 0)
                            {
                                foreach(var fxPrefab in pc.PrefabParticles)
                                {
                                    if(!objPC.PrefabParticles.Contains(fxPrefab))
                                    {
                                        _equipmentFX.Add(fxPrefab);
                                        objPC.PrefabParticles.Add(fxPrefab);
                                        objPC.ParticlesJoints.Add(EquipmentJoints[i]);
                                    }
                                }

                                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(objPC.OnPrefabDownloadComplete, null, pc.PrefabParticles, false);
                            }
                        }
                    }
                }

                // Adding the instance and raising the count together keeps _bodyParts.Count equal
                // to _bodyPartNeeded for equipment parts.
                _bodyParts.Add((GameObject)Instantiate(obj, _bodyPartPos, Quaternion.identity));
                _bodyPartNeeded++;
            }
            else
            {
                GameFlow.LogError("The assetBundle from prefab " + prefabName + " was not found for the customization");
            }
        }

        // The slot counts as settled whether or not a part was added.
        _nbSetEquipments++;
    }

    void SetEquipment()
    {
        // Stops the effects recorded by earlier equipment loads, on the same controller
        // OnEquipmentDownloadDone picks.
        if(_equipmentFX.Count > 0)
        {
            if ((Avatar != null) || (this.GetComponent<ParticlesController>() != null))
            {
                foreach(var fx in _equipmentFX)
                {
                    ParticlesController objPC = this.GetComponent<ParticlesController>();

                    if(objPC == null)
                    {
                        objPC = Avatar.GetComponent<ParticlesController>();
                    }

                    objPC.StopParticles(fx, transform, -1);
                }
            }
        }

        // One entry per slot, indexed through GameGlobals.SubCategoryToSlotId.
        ItemDescription[] itemDescs = new ItemDescription[10];

        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Head]]     = _characterData.Equipment.getSlot(ItemSubCategory.Head);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Legs]]     = _characterData.Equipment.getSlot(ItemSubCategory.Legs);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Torso]]    = _characterData.Equipment.getSlot(ItemSubCategory.Torso);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Neck]]     = _characterData.Equipment.getSlot(ItemSubCategory.Neck);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Ears]]     = _characterData.Equipment.getSlot(ItemSubCategory.Ears);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Mouth]]    = _characterData.Equipment.getSlot(ItemSubCategory.Mouth);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Nose]]     = _characterData.Equipment.getSlot(ItemSubCategory.Nose);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Eyebrows]] = _characterData.Equipment.getSlot(ItemSubCategory.Eyebrows);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Eyelids]]  = _characterData.Equipment.getSlot(ItemSubCategory.Eyelids);
        itemDescs[GameGlobals.SubCategoryToSlotId[ItemSubCategory.Glasses]]  = _characterData.Equipment.getSlot(ItemSubCategory.Glasses);

        int cpt = 0;

        for (int i = 0; i < itemDescs.Length; ++i)
        {
            // A name returned by SwapItemSlots takes precedence over the equipped item's prefab. A
            // slot with neither is settled at once.
            string prefabName = MonkeyBlastManager.Instance.SwapItemSlots(i, itemDescs[i]);

            if (prefabName != null)
            {
                StartCoroutine(AddItemEquip(prefabName, i));
                cpt++;
            }
            else if(itemDescs[i] != null)
            {
                StartCoroutine(AddItemEquip(itemDescs[i].PrefabName, i));
                cpt++;
            }
            else
            {
                _nbSetEquipments++;
            }
        }
    }

    public void SetCustomizationWithCB(SyncedPlayer player, bool snapShotRequested, GameObject callbackObj)
    {
        // Only one callback object is kept; a later request replaces it.
        _callbackObj = callbackObj;
        SetCustomization(player.Character, snapShotRequested);
    }

    public void SetCustomizationWithCB(CharacterLightData character, bool snapShotRequested, GameObject callbackObj)
    {
        _callbackObj = callbackObj;
        SetCustomization(character, snapShotRequested);
    }

    public void SetCustomization(CharacterLightData character, bool snapShotRequested)
    {
        // A non-empty parts list or parts still expected means a build is still in progress, so the request is dropped.
        if(_bodyParts.Count > 0 || _bodyPartNeeded > 0) // Don't apply customization twice we are already computing it
            return;

        // A null character keeps the previously stored data.
        if (character != null)
            _characterData = character;

        _snapShotRequested = snapShotRequested;

        if (_bodyPartsDic == null) // We don't have the script yet, postpone
        {
           _postponeCustomization = true;
            return;
        }

        List<ItemSubCategory> categoryToGet = new List<ItemSubCategory>();
        // An empty legs or torso slot loads the default part from the table.
        if (_characterData.Equipment.getSlot(ItemSubCategory.Legs) == null)
        {
            DownloadBodyPart(_bodyPartsDic.LegsDefault);
            categoryToGet.Add(ItemSubCategory.Legs);
        }
        if (_characterData.Equipment.getSlot(ItemSubCategory.Torso) == null) 
        {
            DownloadBodyPart(_bodyPartsDic.TorsoDefault);
            categoryToGet.Add(ItemSubCategory.Torso);
        }

        int headShapeIndex = _characterData.Customization.GetValue(CustomDataProperties.Head);
        int hairIndex      = _characterData.Customization.GetValue(CustomDataProperties.Hair);

        SetEquipment();//FX Equipment still needed even with mesh combiner

        // Hair and head shape depend on whether the Head and Glasses slots hold items.
        AddBodyPartsForGender(_characterData.Gender, headShapeIndex, hairIndex);
    }

    public void SetMorphization(CharacterLightData character, bool snapShotRequested)
    {
        // Sets a flag that the next Update acts on, reusing PostCombineNewMesh for the snapshot
        // and the callback. A postponed request is replayed in Update through SetCustomization.
        if (_bodyParts.Count > 0) // Don't apply customization twice we are already computing it
            return;

        _characterData = character;
        _snapShotRequested = snapShotRequested;

        if (_bodyPartsDic == null) // We don't have the script yet, postpone
        {
            _postponeCustomization = true;
            return;
        }

        _bCombiningNoMeshes = true;
    }

    void OnPrefabDownloadComplete(string prefabName, object data)
    {
        AssetBundleDownload assetBundleDownload = GameFlow.SceneData.AssetBundleObjects[prefabName];
        GameObject obj = assetBundleDownload.GetMainAsset() as GameObject;
        // A bundle whose main asset is not a GameObject adds no part.
        if (obj != null)
        {
            _bodyParts.Add( (GameObject)Instantiate(obj, _bodyPartPos, Quaternion.identity) );
        }
    }


    void AddBodyPartsForGender(int gender, int headShapeIndex, int hairIndex)
    {
        // Gender 0 uses the male tables, any other value the female ones. Hair loads only when its
        // index is inside the table and neither the Head nor the Glasses slot is filled; for
        // example, hairIndex 3 with three hair entries loads no hair. The head shape loads only
        // when Head is empty. Only the male branch accepts null character data.
        if (gender == 0)
        {
            if (_bodyPartsDic.HairMale.Length > hairIndex && (_characterData == null || (_characterData.Equipment.getSlot(ItemSubCategory.Head) == null && _characterData.Equipment.getSlot(ItemSubCategory.Glasses) == null)))
            {
                DownloadBodyPart(_bodyPartsDic.HairMale[hairIndex]);
            }
            if (_characterData == null || _characterData.Equipment.getSlot(ItemSubCategory.Head) == null)
            {
                DownloadBodyPart(_bodyPartsDic.HeadShapeMale[headShapeIndex]);
            }
        }
        else
        {
            if (_bodyPartsDic.HairFemale.Length > hairIndex && _characterData.Equipment.getSlot(ItemSubCategory.Head) == null && _characterData.Equipment.getSlot(ItemSubCategory.Glasses) == null)
            {
                DownloadBodyPart(_bodyPartsDic.HairFemale[hairIndex]);
            }
            if (_characterData.Equipment.getSlot(ItemSubCategory.Head) == null)
            {
                DownloadBodyPart(_bodyPartsDic.HeadShapeFemale[headShapeIndex]);
            }
        }
    }

    void DownloadBodyPart(string prefabName)
    {
        // An empty name is skipped and not counted, so Update doesn't wait for it.
        if (prefabName != string.Empty)
        {
            _bodyPartNeeded++;
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPrefabDownloadComplete, null , prefabName, false);
        }
    }

    public void SetDefaultCustomization(int gender)
    {
        // Loads default legs and torso plus hair and head entry 0 for the given gender.
        DownloadBodyPart(_bodyPartsDic.LegsDefault);
        DownloadBodyPart(_bodyPartsDic.TorsoDefault);
        AddBodyPartsForGender(gender, 0, 0);

        // No equipment is loaded for the default look, so all slots count as settled and Update
        // combines once the parts arrive.
        _nbSetEquipments = 10;
    }

    public void PlayCallbackSound(AnimationEvent animEvent)
    {
        // Animation event handlers take Unity's AnimationEvent and forward it to the
        // AnimationController on Avatar; nothing happens when Avatar is null.
        if (Avatar != null)
        {
            AnimationController animController = Avatar.GetComponent<AnimationController>();

            if(animController != null)
            {
                animController.PlayCallbackSound(animEvent);
            }
        }
    }

    public void PlayCallbackParticles(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController animController = Avatar.GetComponent<AnimationController>();

            animController.PlayCallbackParticles(animEvent);
        }
    }

    public void StopCallbackParticles(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController animController = Avatar.GetComponent<AnimationController>();

            if(animController != null)
            {
                animController.StopCallbackParticles(animEvent);
            }
        }
    }

    public void PlayCallbackAction(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController animController = Avatar.GetComponent<AnimationController>();

            animController.PlayCallbackAction(animEvent);
        }
    }
}

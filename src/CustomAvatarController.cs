/*
 * Builds an avatar's visual from separately downloaded body-part and equipment prefabs and merges
 * them through the required SkinnedMeshCombiner. Awake requests the BodyPart bundle, and when it
 * arrives Init marks the controller ready. SetCustomization then queues default clothes, up to ten
 * equipment slots, and gender-specific hair and head shape, and each one is instantiated into
 * _bodyParts as its download completes. Update polls the counters every frame and, once every
 * requested part is present and all ten slots are settled, combines them either in a managed
 * coroutine or directly. PostCombineNewMesh then destroys the source instances, sends any snapshot
 * request and callback, and clears the busy flag so that a new customization is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/// <summary>
/// CombineNewMesh finds the combiner with GetComponent, so it must sit on this same object.
/// </summary>
[RequireComponent(typeof(SkinnedMeshCombiner))]
public class CustomAvatarController : MonoBehaviour
{
    /// <summary>
    /// Indexed by equipment slot id: OnEquipmentDownloadDone attaches an item's particles to the
    /// joint at its slot index, and skips particles when the slot is past the end of this list.
    /// </summary>
    public List<Transform> EquipmentJoints = new List<Transform>();
    public Transform ProjectileHandJoint;
    public Transform LeftHandJoint;
    public Transform RightHandJoint;
    public Transform RightThumbJoint;
    public Transform LeftThumbJoint;
    public Transform CollectionJoint;
    public Transform ChatBubbleJoint;
    public Transform[] TailJoints;
    public GameObject Avatar;
    /// <summary>
    /// Emptied, and every instance destroyed, in PostCombineNewMesh after each cycle; while it is
    /// not empty, SetCustomization and SetMorphization return early.
    /// </summary>
    private List<GameObject> _bodyParts = new List<GameObject>(); //Stores all wearable parts after the DB has loaded
    /// <summary>
    /// Every part and equipment instance is spawned at this position (y = 1000) before combining.
    /// </summary>
    private Vector3 _bodyPartPos = new Vector3(0, 1000, 0); //Where the matierial get colored
    private CharacterLightData _characterData;
    private SkinnedMeshCombiner.ColorParams _colors = new SkinnedMeshCombiner.ColorParams();
    private ServerManager _serverManager;
    private UIParty _uiParty;
    /// <summary>
    /// Counts the equipment slots that are settled, out of the ten built in SetEquipment. An empty
    /// slot, a missing asset entry and a finished download each add one. Update combines only at 10
    /// or more.
    /// </summary>
    private int _nbSetEquipments = 0;
    /// <summary>
    /// Particle prefab names this controller added to a ParticlesController for equipment;
    /// SetEquipment stops each of them before it loads the next equipment set.
    /// </summary>
    private List<string> _equipmentFX = new List<string>();
    /// <summary>
    /// Set by each customization request; PostCombineNewMesh consumes it to send a single snapshot
    /// request to the party UI.
    /// </summary>
    private bool _snapShotRequested = false;
    //We render the mesh on the next frame to avoid lag because Unity lags after combining meshes so we keep a reference on the game object
    private GameObject _callbackObj = null;
    /// <summary>
    /// Loaded from the BodyPart bundle in OnBodyPartDownloaded; while it is null, customization
    /// requests are postponed.
    /// </summary>
    private BodyPart _bodyPartsDic;
    /// <summary>
    /// False until the BodyPart bundle is loaded; Update does nothing before that.
    /// </summary>
    private bool _init = false;
    /// <summary>
    /// Set when a customization arrives before _bodyPartsDic is loaded; Update replays it with the
    /// stored data once that data exists.
    /// </summary>
    private bool _postponeCustomization = false;
    private bool _bCombiningMeshes = false;
    /// <summary>
    /// Number of parts requested so far. DownloadBodyPart counts at request time, and
    /// OnEquipmentDownloadDone counts when it adds the instance. Update combines when
    /// _bodyParts.Count equals this value.
    /// </summary>
    private int _bodyPartNeeded = 0;
    /// <summary>
    /// _hideVisual asks Update to disable the renderer; _hiddenVisual records that this has already
    /// been done, so it happens once.
    /// </summary>
    private bool _hideVisual = false;
    private bool _hiddenVisual = false;
    private bool _bMorphingMeshes = false;
    private bool _bCombiningNoMeshes = false;
    private bool _reapplyColorTonic = false;
    private bool _reapplyMorph = false;
    private bool _applyMorph = false;
    private GameObject morphState;

    /// <summary>
    /// True from the moment Update starts a combine until PostCombineNewMesh finishes.
    /// </summary>
    public bool IsBusy
    {
        get { return _bCombiningMeshes; }
    }

    /// <summary>
    /// Set to true after each coroutine combine in CombineNewMesh; the setter lets it be cleared
    /// again.
    /// </summary>
    public bool ReapplyColorTonic
    {
        get { return _reapplyColorTonic; }
        set { _reapplyColorTonic = value; }
    }

    public bool ReapplyMorph
    {
        get { return _reapplyMorph; }
        set { _reapplyMorph = value; }
    }

    public bool MorphMeshes
    {
        get { return _bMorphingMeshes; }
        set { _bMorphingMeshes = value; }
    }

    /// <summary>
    /// Setting this makes the next Update run PostCombineNewMesh without merging, which still
    /// destroys leftover instances and fires pending callbacks.
    /// </summary>
    public bool ReCombineNoMeshes
    {
        get { return _bCombiningNoMeshes; }
        set { _bCombiningNoMeshes = value; }
    }

    public CharacterLightData CharacterData
    {
        get { return _characterData; }
    }

    private void Start()
    {
        // Reparents this visual under the room's monkeys folder.
        transform.parent = RoomManager.GetMonkeysFolder().transform;
    }

    private void Awake()
    {
        // Init runs only after this bundle is delivered to OnBodyPartDownloaded, so the controller
        // stays inactive until then.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnBodyPartDownloaded, null, "BodyPart");
    }

    void OnBodyPartDownloaded(string prefabName, System.Object data)
    {

        // Only the BodyPart bundle initializes the controller; other names are ignored.
        if (prefabName == "BodyPart")
        {
            GameObject bodyPartObj = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("BodyPart");
            _bodyPartsDic = bodyPartObj.GetComponent<BodyPart>();
            Init();
        }

    }

    private void Init()
    {
        _serverManager = GameFlow.ServerManager;
        _uiParty = GameFlow.PartyManager;

        if (_serverManager == null)
        {
            // Without a server manager, a male default look (gender 0) is queued right away.
            SetDefaultCustomization(0);
        }

        if (Avatar != null)
        {
            // Renames this object from the avatar's suffix starting at '#'. Example: an avatar
            // named "xSA#7" gives "SA#MonkeyVisual#7". A name with no '#', or with '#' at index 0,
            // leaves the name unchanged.
            int internalId = Avatar.name.IndexOf("#");

            if (internalId > 0)
            {
                this.name = "MonkeyVisual" + Avatar.name.Substring(internalId);

                if (Avatar.name.Contains("SA"))
                {
                    this.name = "SA#" + this.name;
                }
                else if (Avatar.name.Contains("MA"))
                {
                    this.name = "MA#" + this.name;
                }
            }

        }

        _init = true;

        // In MonkeyBlast levels, Update hides the renderer once it finds no combine ready.
        if (GameFlow.InfoLevel != null && GameFlow.InfoLevel.IsMonkeyBlast())
        {
            _hideVisual = true;
        }

    }

    private void Update()
    {
        // This branch ignores _bCombiningMeshes, so a no-mesh cycle can run even while a combine
        // is marked busy.
        if (_init && _bCombiningNoMeshes)
        {
            // The counters are reset and the busy flag is set before MorphNewMesh, which clears
            // the flag again in the same frame through PostCombineNewMesh.
            _nbSetEquipments = 0;
            _bodyPartNeeded = 0;
            _bCombiningMeshes = true;
            MorphNewMesh();
            _bCombiningNoMeshes = false;
            return;
        }

        if (_init && !_bCombiningMeshes)
        {
            // A postponed request is replayed here once the BodyPart data exists.
            if (_postponeCustomization && _bodyPartsDic != null)
            {
                _postponeCustomization = false;
                SetCustomization(_characterData, _snapShotRequested);
            }

            // Combines only when every requested part has arrived, at least one part exists, and
            // all ten slots are settled. Example: legs, torso, hair and head requested make 4;
            // when one equipped backpack arrives, _bodyPartNeeded and _bodyParts.Count both reach
            // 5.
            if (_bodyParts.Count == _bodyPartNeeded && _bodyParts.Count > 0 && _nbSetEquipments >= 10)
            {
                _nbSetEquipments = 0;
                _bodyPartNeeded = 0;
                _bCombiningMeshes = true;
                //We render the mesh on the next frame to avoid lag because Unity lags after combining meshes

                if (GameFlow.Manager != null && GameFlow.Manager.ProceedAvatarCombineMesh)
                {
                    // Only this path merges through the SkinnedMeshCombiner; the other path cleans
                    // up and fires callbacks without merging.
                    StartCoroutine(CombineNewMesh());

                }
                else
                {
                    PostCombineNewMesh();
                }
            }
            else
            if (_hideVisual && !_hiddenVisual)
            {
                SetDisplay(false);
                _hiddenVisual = true;
            }
        }
    }
    public void SetDisplay(bool display)
    {
        // Toggles only the first SkinnedMeshRenderer found on this object or its children, which
        // must exist.
        SkinnedMeshRenderer skinMesh = GetComponentInChildren<SkinnedMeshRenderer>();
        skinMesh.enabled = display;
    }

    public void ChangeColor(Color color, string textureType)
    {
        // Ignores both arguments and reruns the whole customization with the stored character
        // data, so the colors come from that data.
        SetCustomization(_characterData, _snapShotRequested);
    }


    private SkinnedMeshCombiner.ColorParams PreCombineNewMesh(SkinnedMeshCombiner smc)
    {
        // The one-argument form always initializes the combiner; passing true for bSkip leaves it
        // as it is.
        return PreCombineNewMesh(smc, false);
    }

    private SkinnedMeshCombiner.ColorParams PreCombineNewMesh(SkinnedMeshCombiner smc, bool bSkip)
    {

        if (!bSkip)
            smc.Init();

        SkinnedMeshCombiner.ColorParams colors = new SkinnedMeshCombiner.ColorParams();

        // With no character data, all three colors are opaque white. Otherwise fur, skin and hair
        // take their RGB from the FurPrimaryColor, FurSecondaryColor and HairIndex color entries,
        // with alpha forced to 1.
        if (_characterData == null)
        {
            colors.fur = new Color(1f, 1f, 1f, 1f);
            colors.skin = new Color(1f, 1f, 1f, 1f);
            colors.hair = new Color(1f, 1f, 1f, 1f);
        }
        else
        {

            colors.fur = new Color(_characterData.Customization.GetColor(CustomDataProperties.FurPrimaryColor).Red,
                                  _characterData.Customization.GetColor(CustomDataProperties.FurPrimaryColor).Green,
                                  _characterData.Customization.GetColor(CustomDataProperties.FurPrimaryColor).Blue,
                                  1f);

            colors.skin = new Color(_characterData.Customization.GetColor(CustomDataProperties.FurSecondaryColor).Red,
                                  _characterData.Customization.GetColor(CustomDataProperties.FurSecondaryColor).Green,
                                  _characterData.Customization.GetColor(CustomDataProperties.FurSecondaryColor).Blue,
                                  1f);

            colors.hair = new Color(_characterData.Customization.GetColor(CustomDataProperties.HairIndex).Red,
                                  _characterData.Customization.GetColor(CustomDataProperties.HairIndex).Green,
                                  _characterData.Customization.GetColor(CustomDataProperties.HairIndex).Blue,
                                  1f);
        }

        // Every current part instance is handed to the combiner; the list itself is kept so that
        // PostCombineNewMesh can destroy the instances.
        for (int i = 0; i < _bodyParts.Count; i++)
        {
            smc.AddItemToList(_bodyParts[i]);
        }

        return colors;
    }

    private void MorphNewMesh()
    {
        // Runs the post-combine cleanup without merging anything.
        PostCombineNewMesh();
    }

    private IEnumerator CombineNewMesh()
    {
        // Initializes the combiner, feeds it all parts and runs its CombineMeshes through the
        // CombineMesh coroutine manager before marking color and morph for reapplication.
        SkinnedMeshCombiner smc = GetComponent<SkinnedMeshCombiner>();
        SkinnedMeshCombiner.ColorParams colors = PreCombineNewMesh(smc);
        CoroutineManager crm = GameFlow.CoroutineManagerFactory.GetManager(CoroutineManagerFactory.CoroutineType.CombineMesh);
        // Yielding on StartCoroutine waits for the managed combine to finish, so the part
        // instances are still alive while they are merged.
        yield return StartCoroutine(crm.ManageCoroutine(smc.CombineMeshes(colors), true));

        _reapplyColorTonic = true;
        _reapplyMorph = true;

        PostCombineNewMesh();

    }

    /// <summary>
    /// Ends every combine cycle; clearing _bCombiningMeshes last lets Update and SetCustomization
    /// accept new work.
    /// </summary>
    private void PostCombineNewMesh()
    {
        while (_bodyParts.Count > 0)
        {
            // Removing index 0 on each pass empties the list while destroying every instance.
            Destroy(_bodyParts[0]);
            _bodyParts.RemoveAt(0);
        }

        if (_uiParty != null && _snapShotRequested)
        {
            // The flag is cleared first, so each request produces one snapshot.
            _snapShotRequested = false;
            _uiParty.AddSnapShotRequest(_characterData.Name,gameObject);
        }

        if (_callbackObj != null)
        {
            // The object stored by SetCustomizationWithCB gets OnCustomizationDone once, with no
            // error if it lacks that method.
            _callbackObj.SendMessage("OnCustomizationDone", SendMessageOptions.DontRequireReceiver);
            _callbackObj = null;
        }

        _bCombiningMeshes = false;
    }

    public void UpdateSnapShot()
    {
        // Requests a snapshot at once, without waiting for a combine; _characterData must already
        // be set.
        if (_uiParty != null)
        {
            _uiParty.AddSnapShotRequest(_characterData.Name,gameObject);
        }
    }

    public void ResetColor()
    {
        // Reruns the customization from stored data; SetCustomization ignores the call while parts
        // are pending.
        if (_characterData != null)
        {
           
            SetCustomization(_characterData, _snapShotRequested);
        }
        else
        {
            GameFlow.LogError("_characterData is null, can't reset color.");
        }
    }

    private void RegisterAnimations()
    {
        // Registers this object's legacy Animation component with an AnimationController on the
        // same object, if there is one.
        AnimationController ac = GetComponent<AnimationController>();
        if (ac)
        {
            ac.RegisterAnimation(this.gameObject.animation);
        }
    }

    public void Initialize()
    {
        RegisterAnimations();
    }

    private IEnumerator AddItemEquip(string prefabName, int slot)
    {
        int i = 0;
        // Waits one frame per slot index before the download starts, so slot 3 starts three frames
        // after the call.
        while (i < slot)
        {
            yield return 0;
            i++;
        }

        AssetInfo ainfo = null;

        if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(prefabName, out ainfo))
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnEquipmentDownloadDone, slot, prefabName);
        }
        else
        {
            // A prefab unknown to the level's asset table gets no download callback, so it is
            // counted as settled here.
            GameFlow.LogError("AddItemEquip: No AssetInfo for:" + prefabName);
            _nbSetEquipments++;
        }

    }

    private void OnEquipmentDownloadDone(string prefabName, System.Object data)
    {
        // data carries the slot index that AddItemEquip passed to the download.
        int slot = (int)data;
        PrefabInfo pinfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
        if (pinfo != null)
        {
            AssetBundleDownload abd = GameFlow.SceneData.AssetBundleObjects[pinfo.Name];
            GameObject equipmentPref = abd.GetMainAsset() as GameObject;

            if (equipmentPref != null)
            {
                if (equipmentPref.GetComponent<ParticlesController>() != null)
                {
                    // Particles are attached only when the avatar is not the local player or this
                    // object has its own ParticlesController, and the slot has a joint.
                    if ((GameFlow.Player != null && Avatar != null && Avatar != GameFlow.Player) || GetComponent<ParticlesController>() != null)
                    {
                        if (slot < EquipmentJoints.Count)
                        {
                            ParticlesController particleCtrl = equipmentPref.GetComponent<ParticlesController>();

                            ParticlesController particleCtrlMonkey = GetComponent<ParticlesController>();

                            // Falls back to the avatar's controller when this object has none.
                            if (particleCtrlMonkey == null)
                                particleCtrlMonkey = Avatar.GetComponent<ParticlesController>();

                            if (particleCtrl.PrefabParticles.Count > 0)
                            {
                                foreach (string prefabParticle in particleCtrl.PrefabParticles)
                                {
                                    // Names already present are skipped. Each new name is appended
                                    // together with its slot's joint, so PrefabParticles and
                                    // ParticlesJoints stay index-aligned, and it is recorded in
                                    // _equipmentFX so it can be stopped later.
                                    if (!particleCtrlMonkey.PrefabParticles.Contains(prefabParticle))
                                    {
                                        _equipmentFX.Add(prefabParticle);

                                        particleCtrlMonkey.PrefabParticles.Add(prefabParticle);
                                        particleCtrlMonkey.ParticlesJoints.Add(EquipmentJoints[slot]);
                                    }
                                }

                                // Downloads all of the item's particle prefabs, including names
                                // skipped as duplicates; the host controller handles completion.
                                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(particleCtrlMonkey.OnPrefabDownloadComplete, null, particleCtrl.PrefabParticles);
                            }
                        }
                    }
                }

                // The instance and the requested count grow together, so equipment never leaves
                // _bodyParts.Count behind _bodyPartNeeded.
                _bodyParts.Add((GameObject)Instantiate(equipmentPref, _bodyPartPos, Quaternion.identity));
                _bodyPartNeeded++;
            }
            else
            {
                GameFlow.LogError("The assetBundle from prefab " + prefabName + " was not found for the customization");
            }
        }

        // Counted as settled whether or not the prefab was found.
        _nbSetEquipments++;
    }

    private void SetEquipment()
    {

        // Stops the particles left by the previous equipment on this object's ParticlesController,
        // or on the avatar's if this object has none.
        if (_equipmentFX.Count > 0)
        {
            if (Avatar != null || GetComponent<ParticlesController>() != null)
            {
                foreach (string particle in _equipmentFX)
                {

                    ParticlesController particleCtrlMonkey = GetComponent<ParticlesController>();

                    if (particleCtrlMonkey == null)
                        particleCtrlMonkey = Avatar.GetComponent<ParticlesController>();

                    particleCtrlMonkey.StopParticles(particle, transform, -1);

                }
            }
        }

        // The array index is the slot id from GameGlobals.SubCategoryToSlotId; that id also sets
        // the frame delay in AddItemEquip and the joint taken from EquipmentJoints.
        ItemDescription[] equips = new ItemDescription[10];
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.HeadWearHats]] = _characterData.Equipment.getSlot(ItemSubCategory.HeadWearHats);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.FullBodyWearPants]] = _characterData.Equipment.getSlot(ItemSubCategory.FullBodyWearPants);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.FullBodyWearTorso]] = _characterData.Equipment.getSlot(ItemSubCategory.FullBodyWearTorso);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.BackPackBack]] = _characterData.Equipment.getSlot(ItemSubCategory.BackPackBack);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.WingsBack]] = _characterData.Equipment.getSlot(ItemSubCategory.WingsBack);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.MiscellaneousGadgetBack]] = _characterData.Equipment.getSlot(ItemSubCategory.MiscellaneousGadgetBack);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.MiscellaneousGadgetShoulders]] = _characterData.Equipment.getSlot(ItemSubCategory.MiscellaneousGadgetShoulders);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.MiscellaneousGadgetLeftHand]] = _characterData.Equipment.getSlot(ItemSubCategory.MiscellaneousGadgetLeftHand);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.MiscellaneousGadgetRightHand]] = _characterData.Equipment.getSlot(ItemSubCategory.MiscellaneousGadgetRightHand);
        equips[GameGlobals.SubCategoryToSlotId[ItemSubCategory.HeadWearFaceMask]] = _characterData.Equipment.getSlot(ItemSubCategory.HeadWearFaceMask);

        int i = 0;
        for (i = 0; i < equips.Length; i++)
        {
            // Empty slots count as settled at once, so with nothing equipped _nbSetEquipments
            // reaches 10 within this loop.
            if (equips[i] != null)
            {
                StartCoroutine(AddItemEquip(equips[i].PrefabName, i));
            }
            else
            {
                _nbSetEquipments++;
            }
        }
    }

    /// <summary>
    /// Used to get a callback when the customization is finished. Allows us to wait to clone the mesh for the paper doll.
    /// </summary>
    public void SetCustomizationWithCB(SyncedPlayer player, bool snapShotRequested, GameObject callbackObj)
    {
        // Stored before the request even if SetCustomization then returns early; only
        // PostCombineNewMesh clears it.
        _callbackObj = callbackObj;
        SetCustomization(player.Character, snapShotRequested);
    }

    public void SetCustomizationWithCB(CharacterLightData character, bool snapShotRequested, GameObject callbackObj)
    {
        _callbackObj = callbackObj;
        SetCustomization(character, snapShotRequested);
    }

    /// <summary>
    /// Queues the downloads for one customization; Update combines them once they have all arrived.
    /// </summary>
    public void SetCustomization(CharacterLightData character, bool snapShotRequested)
    {
        // Ignored while an earlier customization still holds or awaits parts.
        if (_bodyParts.Count > 0 || _bodyPartNeeded > 0 || (_nbSetEquipments > 0 && _nbSetEquipments < 10))
        {
            return;
        }

        // A null character keeps the data stored before.
        if (character != null)
        {
            _characterData = character;
        }
        _snapShotRequested = snapShotRequested;


        // Until the BodyPart data is loaded, the request is only recorded and Update replays it.
        if (_bodyPartsDic == null)
        {
            _postponeCustomization = true;
            return;
        }

        List<ItemSubCategory> equipmentSlotsFilled = new List<ItemSubCategory>();
        // Default legs and torso are used only when no pants or torso item is equipped.
        if (_characterData.Equipment.getSlot(ItemSubCategory.FullBodyWearPants) == null)
        {
            DownloadBodyPart(_bodyPartsDic.LegsDefault);
            equipmentSlotsFilled.Add(ItemSubCategory.FullBodyWearPants);
        }

        if (_characterData.Equipment.getSlot(ItemSubCategory.FullBodyWearTorso) == null)
        {
            DownloadBodyPart(_bodyPartsDic.TorsoDefault);
            equipmentSlotsFilled.Add(ItemSubCategory.FullBodyWearTorso);
        }

        // Both values select entries in the gender's hair and head-shape arrays.
        int headShapeIndex = _characterData.Customization.GetValue(CustomDataProperties.HeadShapeIndex);
        int hairIndex = _characterData.Customization.GetValue(CustomDataProperties.HairIndex);

        SetEquipment();
        AddBodyPartsForGender(_characterData.Gender, headShapeIndex, hairIndex);
    }

    /// <summary>
    /// Requests a cycle that merges no new parts; ignored while part instances are still present.
    /// </summary>
    public void SetMorphization(CharacterLightData character, bool snapShotRequested)
    {
        if (_bodyParts.Count > 0)
        {
            return;
        }

        _characterData = character;
        _snapShotRequested = snapShotRequested;

        if (_bodyPartsDic == null)
        {
            _postponeCustomization = true;
            return;
        }

        _bCombiningNoMeshes = true;
    }

    private void OnPrefabDownloadComplete(string prefabName, System.Object data)
    {
        // The download was already counted in _bodyPartNeeded when DownloadBodyPart started it.
        AssetBundleDownload ad = GameFlow.SceneData.AssetBundleObjects[prefabName];
        GameObject go = (GameObject)ad.GetMainAsset();
        if (go != null)
        {
            _bodyParts.Add((GameObject)Instantiate(go, _bodyPartPos, Quaternion.identity));
        }
    }



    /// <summary>
    /// Gender 0 uses the male arrays, and any other value the female ones. Hair is added only when
    /// hairIndex is inside the array and neither a hat nor a face mask is equipped; the head shape
    /// only when no hat is equipped. The male branch also works with null character data, as for a
    /// default look requested before any character is set.
    /// </summary>
    private void AddBodyPartsForGender(int gender, int headShapeIndex, int hairIndex)
    {
        if (gender == 0)
        {
            if (_bodyPartsDic.HairMale.Length > hairIndex && (_characterData == null || (_characterData.Equipment.getSlot(ItemSubCategory.HeadWearHats) == null
                && _characterData.Equipment.getSlot(ItemSubCategory.HeadWearFaceMask) == null)))
            {
                DownloadBodyPart(_bodyPartsDic.HairMale[hairIndex]);
            }

            if (_characterData == null || _characterData.Equipment.getSlot(ItemSubCategory.HeadWearHats) == null)
            {
                DownloadBodyPart(_bodyPartsDic.HeadShapeMale[headShapeIndex]);
            }
        }
        else
        {
            if (_bodyPartsDic.HairFemale.Length > hairIndex && _characterData.Equipment.getSlot(ItemSubCategory.HeadWearHats) == null
                && _characterData.Equipment.getSlot(ItemSubCategory.HeadWearFaceMask) == null)
            {
                DownloadBodyPart(_bodyPartsDic.HairFemale[hairIndex]);
            }

            if (_characterData.Equipment.getSlot(ItemSubCategory.HeadWearHats) == null)
            {
                DownloadBodyPart(_bodyPartsDic.HeadShapeFemale[headShapeIndex]);
            }
        }
    }



    private void DownloadBodyPart(string prefabName)
    {
        // Empty names are neither counted nor downloaded.
        if (prefabName != string.Empty)
        {

            // The count rises before the download starts, so Update cannot treat the parts as
            // complete while this one is still in flight.
            _bodyPartNeeded++;

            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPrefabDownloadComplete, null, prefabName);
        }
    }

    public void SetDefaultCustomization(int gender)
    {
        // Queues default legs and torso, plus the hair and head shape at index 0 for the given
        // gender.
        DownloadBodyPart(_bodyPartsDic.LegsDefault);
        DownloadBodyPart(_bodyPartsDic.TorsoDefault);
        AddBodyPartsForGender(gender, 0, 0);
        // No equipment is loaded for the default look, so all slots count as settled and Update
        // combines once the parts arrive.
        _nbSetEquipments = 10;
    }

    /// <summary>
    /// Called by animation events and forwarded to the avatar's AnimationController; in the pet
    /// masters arena an extra 0.3f argument is passed.
    /// </summary>
    public void PlayCallbackSound(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController ac = Avatar.GetComponent<AnimationController>();

            if (ac != null)
            {
                if (GameFlow.InfoLevel.IsPetMastersArena())
{
                    ac.PlayCallbackSound(animEvent, 0.3f);
                }
                else
                {
                    ac.PlayCallbackSound(animEvent);
                }
            }
        }
    }

    public void PlayCallbackParticles(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController ac = Avatar.GetComponent<AnimationController>();
            // Forwards the particle event to the avatar's AnimationController.
            ac.PlayCallbackParticles(animEvent);
        }
    }

    public void StopCallbackParticles(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController ac = Avatar.GetComponent<AnimationController>();

            if (ac != null)
            {
                ac.StopCallbackParticles(animEvent);
            }
        }
    }

    public void PlayCallbackAction(AnimationEvent animEvent)
    {
        if (Avatar != null)
        {
            AnimationController ac = Avatar.GetComponent<AnimationController>();
            // Forwards the action event to the avatar's AnimationController.
            ac.PlayCallbackAction(animEvent);
        }
    }

    private delegate void PostCombineNewMeshDelegate();
}

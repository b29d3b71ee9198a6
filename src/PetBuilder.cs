/*
 * Builds a pet on an existing GameObject from separately downloaded banks: skin mesh, animations,
 * visual effects and sound effects. The constructor starts every bank load with a completion
 * callback for its kind. Each callback marks a slot in that kind's readiness dictionary, and once
 * all of a kind's slots are marked, its initializer copies the bank contents into controllers
 * attached to the pet. Each initializer that succeeds removes its entry from the list of needed
 * parts, and removing the last one fires the ready callback with the animations grouped by type.
 * Skin mesh readiness is tracked with the visual effects, so the mesh is built just before the
 * effects that attach to its joints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PetBuilder
{
    /// <summary>
    /// Parts still to be built. The constructor puts all four in _partNeededList, and each
    /// initializer removes its own part on success.
    /// </summary>
    private enum PartsNeeded : int
    {
        SkinMesh,
        Animations,
        VFXs,
        SFXs
    }

    /// <summary>
    /// Called with false and a null dictionary when a bank load cannot be started, or with true and
    /// the animation infos grouped by type once every part is built.
    /// </summary>
    public delegate void OnPetReadyDelegate(bool success, Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> dict);

    /// <summary>
    /// Slots in the readiness dictionaries. SkinMesh appears only in the VFX dictionary, because
    /// the skin mesh bank reports through the VFX callback.
    /// </summary>
    private enum BankType : int
    {
        Global,
        Specific,
        Ability,
        SkinMesh
    }

    /// <summary>
    /// Readiness flags, one per bank slot, all false at the start. A kind's initializer runs only
    /// when every flag in its dictionary is true.
    /// </summary>
    private Dictionary<BankType, bool> _SFXBanksDownloaded;
    private Dictionary<BankType, bool> _VFXBanksDownloaded;
    private Dictionary<BankType, bool> _animBanksDownloaded;

    /// <summary>
    /// Parts not yet built. When it becomes empty, RemovePartNeeded fires the ready callback.
    /// </summary>
    private List<PartsNeeded> _partNeededList;

    /// <summary>
    /// Animation infos per type, in the order the controller accepted their clips. This dictionary
    /// is passed to the ready callback.
    /// </summary>
    private Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> _animInfoByType;

    private PetInformation _petInformation;
    /// <summary>
    /// Set to null in RemovePartNeeded once all parts are built, which makes the initializers' null
    /// checks stop any later work.
    /// </summary>
    private GameObject _petObject;
    /// <summary>
    /// Set to null after the success call, so it receives true at most once.
    /// </summary>
    private OnPetReadyDelegate _petReadyCB;
    private SoundController _soundController;
    private AnimationController _animationController;
    private ParticlesController _particlesController;


    public PetBuilder(GameObject petObject, PetInformation petInformation, OnPetReadyDelegate petReadyCB)
    {
        _SFXBanksDownloaded = new Dictionary<BankType, bool>();
        _SFXBanksDownloaded.Add(BankType.Global, false);
        _SFXBanksDownloaded.Add(BankType.Specific, false);
        _SFXBanksDownloaded.Add(BankType.Ability, false);

        _VFXBanksDownloaded = new Dictionary<BankType, bool>();
        _VFXBanksDownloaded.Add(BankType.Global, false);
        _VFXBanksDownloaded.Add(BankType.Specific, false);
        _VFXBanksDownloaded.Add(BankType.Ability, false);
        _VFXBanksDownloaded.Add(BankType.SkinMesh, false);

        _animBanksDownloaded = new Dictionary<BankType, bool>();
        _animBanksDownloaded.Add(BankType.Global, false);
        _animBanksDownloaded.Add(BankType.Specific, false);
        _animBanksDownloaded.Add(BankType.Ability, false);

        _partNeededList = new List<PartsNeeded>();
        _animInfoByType = new Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>>();

        _petObject = petObject;
        _petInformation = petInformation;
        _petReadyCB = petReadyCB;

        // The controllers are attached before the empty-name shortcuts below. A shortcut that
        // completes the sound slots runs InitializeSFXBanks immediately, and that method needs
        // _soundController.
        _soundController = _petObject.AddComponent<SoundController>();
        _animationController = _petObject.AddComponent<AnimationController>();

        _partNeededList.Add(PartsNeeded.SkinMesh);
        _partNeededList.Add(PartsNeeded.Animations);
        _partNeededList.Add(PartsNeeded.VFXs);
        _partNeededList.Add(PartsNeeded.SFXs);

        // An optional bank with no name is never loaded. Its slot is marked by calling the
        // callback directly with that same name, and the callback's name comparisons then match
        // the slot it belongs to. The global and specific animation banks and the skin mesh bank
        // have no such shortcut and are treated as required.
        if (string.IsNullOrEmpty(_petInformation.AnimBankNameAbility))
        {
            OnAnimBankDownloadedCB(_petInformation.AnimBankNameAbility);
        }

        if (string.IsNullOrEmpty(_petInformation.VFXBankNameGlobal))
        {
            OnVFXBankDownloadedCB(_petInformation.VFXBankNameGlobal);
        }

        if (string.IsNullOrEmpty(_petInformation.VFXBankNameSpecific))
        {
            OnVFXBankDownloadedCB(_petInformation.VFXBankNameSpecific);
        }

        if (string.IsNullOrEmpty(_petInformation.VFXBankNameAbility))
        {
            OnVFXBankDownloadedCB(_petInformation.VFXBankNameAbility);
        }

        if (string.IsNullOrEmpty(_petInformation.SFXBankNameGlobal))
        {
            OnSFXBankDownloadedCB(_petInformation.SFXBankNameGlobal);
        }

        if (string.IsNullOrEmpty(_petInformation.SFXBankNameSpecific))
        {
            OnSFXBankDownloadedCB(_petInformation.SFXBankNameSpecific);
        }

        if (string.IsNullOrEmpty(_petInformation.SFXBankNameAbility))
        {
            OnSFXBankDownloadedCB(_petInformation.SFXBankNameAbility);
        }

        // The || chain short-circuits, so the first LoadBank that returns false stops the
        // remaining loads from being started. Optional banks use IsNullOrEmpty(name) || LoadBank,
        // so an empty name counts as success without a load. The skin mesh bank reports through
        // OnVFXBankDownloadedCB, which marks BankType.SkinMesh.
        if (!GameFlow.AnimationBankManager.LoadBank(_petInformation.AnimBankNameGlobal, OnAnimBankDownloadedCB) ||
            !GameFlow.AnimationBankManager.LoadBank(_petInformation.AnimBankNameSpecific, OnAnimBankDownloadedCB) ||
            !GameFlow.SkinMeshBankManager.LoadBank(_petInformation.SkinMeshBankName, OnVFXBankDownloadedCB) ||
            !(string.IsNullOrEmpty(_petInformation.AnimBankNameAbility) || GameFlow.AnimationBankManager.LoadBank(_petInformation.AnimBankNameAbility, OnAnimBankDownloadedCB)) ||
            !(string.IsNullOrEmpty(_petInformation.VFXBankNameGlobal) || GameFlow.VFXBankManager.LoadBank(_petInformation.VFXBankNameGlobal, OnVFXBankDownloadedCB)) ||
            !(string.IsNullOrEmpty(_petInformation.VFXBankNameSpecific) || GameFlow.VFXBankManager.LoadBank(_petInformation.VFXBankNameSpecific, OnVFXBankDownloadedCB)) ||
            !(string.IsNullOrEmpty(_petInformation.VFXBankNameAbility) || GameFlow.VFXBankManager.LoadBank(_petInformation.VFXBankNameAbility, OnVFXBankDownloadedCB)) ||
            !(string.IsNullOrEmpty(_petInformation.SFXBankNameGlobal) || GameFlow.SFXBankManager.LoadBank(_petInformation.SFXBankNameGlobal, OnSFXBankDownloadedCB)) ||
            !(string.IsNullOrEmpty(_petInformation.SFXBankNameSpecific) || GameFlow.SFXBankManager.LoadBank(_petInformation.SFXBankNameSpecific, OnSFXBankDownloadedCB)) ||
            !(string.IsNullOrEmpty(_petInformation.SFXBankNameAbility) || GameFlow.SFXBankManager.LoadBank(_petInformation.SFXBankNameAbility, OnSFXBankDownloadedCB)))
        {
            // The caller is told false, with no dictionary.
            Debug.LogError("Could not initialize a Pet because some prefab to download are missing.");

            if (_petReadyCB != null)
            { 
                _petReadyCB(false, null);
            }
        }
    }

    /// <summary>
    /// True only when every animation slot is marked. Slots are added only in the constructor, so
    /// the set is always Global, Specific and Ability.
    /// </summary>
    private bool AllAnimationBankDownloaded()
    {
        foreach (bool dwnlded in _animBanksDownloaded.Values)
        {
            if (!dwnlded)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Marks every animation slot whose configured name equals bankName, so a name shared by two
    /// slots marks both. Once all three are marked it builds the animations. Because it can run
    /// more than once, InitializeAnimBank checks that Animations is still needed.
    /// </summary>
    private void OnAnimBankDownloadedCB(string bankName)
    {
        if (bankName == _petInformation.AnimBankNameGlobal)
        {
            _animBanksDownloaded[BankType.Global] = true;
        }

        if (bankName == _petInformation.AnimBankNameSpecific)
        {
            _animBanksDownloaded[BankType.Specific] = true;
        }

        if (bankName == _petInformation.AnimBankNameAbility)
        {
            _animBanksDownloaded[BankType.Ability] = true;
        }

        if (AllAnimationBankDownloaded())
        {
            InitializeAnimBank();
        }
    }

    private void InitializeAnimBank()
    {
        // Proceeds only while Animations is still needed and RemovePartNeeded has not yet released
        // the pet object.
        if (_partNeededList.Contains(PartsNeeded.Animations) && _petObject != null && this != null && _animationController != null)
        {
            GameObject globalAnimBank = GameFlow.AnimationBankManager.GetBank(_petInformation.AnimBankNameGlobal);
            GameObject specificAnimBank = GameFlow.AnimationBankManager.GetBank(_petInformation.AnimBankNameSpecific);
            GameObject abilityAnimBank = GameFlow.AnimationBankManager.GetBank(_petInformation.AnimBankNameAbility);

            // The global and specific banks are both required for the part to count as built. The
            // ability bank is optional and handled separately below.
            if (globalAnimBank != null && specificAnimBank != null)
            {
                PetAnimationBank petGlobalAnimationBank = globalAnimBank.GetComponent<PetAnimationBank>();
                PetAnimationBank petSpecificAnimationBank = specificAnimBank.GetComponent<PetAnimationBank>();

                if ((petGlobalAnimationBank != null) && (petSpecificAnimationBank != null))
                {
                    // A legacy Animation component is added and handed to the controller before
                    // the clips are added. Global clips go in before specific ones, so global
                    // clips take the plain type names and specific clips get numbered names (see
                    // AddAnimInfos).
                    _petObject.AddComponent<Animation>();
                    _animationController.RegisterAnimation(_petObject.animation);
                    
                    // Adding global animation bank
                    AddBankAnimations(petGlobalAnimationBank);

                    // Adding specific animation bank
                    AddBankAnimations(petSpecificAnimationBank);

                    // Animations counts as built at this point. Ability clips below are optional
                    // and do not affect the part list.
                    RemovePartNeeded(PartsNeeded.Animations);
                }

                if (abilityAnimBank != null)
                {
                    PetAbilityAnimationBank petAbilityAnimationBank = abilityAnimBank.GetComponent<PetAbilityAnimationBank>();

                    if (petAbilityAnimationBank != null)
                    {
                        AddBankAnimations(petAbilityAnimationBank);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds clips from every bank entry whose ability type matches the pet's, wrapping each
    /// PetAbilityAnimInfo as a PetAnimInfo. A pet without an ability gets none. Unlike the
    /// personality overload, it does not stop at the first matching entry.
    /// </summary>
    private void AddBankAnimations(PetAbilityAnimationBank petAnimationBank)
    {
        if (_petInformation.PetAbility != null)
        {
            foreach (PetAbilityAnimationBankInfo bankInfo in petAnimationBank.BankList)
            {
                if (bankInfo.AbilityType == _petInformation.PetAbility.AbilityParams.AbilityType)
                {
                    foreach (PetAbilityAnimInfo animInfo in bankInfo.Animations)
                    {
                        AddAnimInfos(new PetAnimInfo(animInfo));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses only the first entry in BankList that is either personality-neutral (NONE) or matches
    /// the pet's personality, then stops. List order therefore decides, and a NONE entry placed
    /// before the pet's own personality entry wins. If no entry qualifies, nothing is added.
    /// </summary>
    private void AddBankAnimations(PetAnimationBank petAnimationBank)
    {
        foreach (PetAnimationBankInfo bankInfo in petAnimationBank.BankList)
        {
            if (bankInfo.PersonalityType == PetAnimationBankInfo.PetPersonality.NONE ||
                bankInfo.PersonalityType == _petInformation.PersonalityType)
            {
                foreach (PetAnimInfo animInfo in bankInfo.Animations)
                {
                    AddAnimInfos(animInfo);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Skips infos with no clip. Picks the first free clip name: the type name, then the type name
    /// with 1, 2 and so on appended. Example: with Idle and Idle1 already added, the loop tries
    /// Idle, then Idle1 (nbAnim becomes 2), then Idle2 (nbAnim 3), and uses Idle2.
    /// </summary>
    private void AddAnimInfos(PetAnimInfo animInfo)
    {
        if (animInfo != null && animInfo.Animation != null)
        {
            int nbAnim = 1;
            string animName = animInfo.Type.ToString();

            while (_animationController.AnimationClipAdded(animName))
            {
                animName = animInfo.Type.ToString() + nbAnim;
                nbAnim++;
            }

            // The info is recorded only if the controller accepted the clip, so the dictionary
            // holds only clips that were actually added.
            if (_animationController.AddAnim(animInfo.Animation, animName, animInfo.Animation.wrapMode))
            {
                // Creates the type's list on first use and otherwise appends, which keeps the
                // order in which clips were added.
                if (!_animInfoByType.ContainsKey(animInfo.Type))
                {
                    List<PetAnimInfo> petAnimInfoList = new List<PetAnimInfo>();
                    petAnimInfoList.Add(animInfo);

                    _animInfoByType.Add(animInfo.Type, petAnimInfoList);
                }
                else
                {
                    _animInfoByType[animInfo.Type].Add(animInfo);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab named SkinMeshName from the skin mesh bank manager, moves its
    /// top-level children onto the pet object, then discards the empty instance root.
    /// </summary>
    private void InitializeSkinMesh()
    {
        if (_partNeededList.Contains(PartsNeeded.SkinMesh) && _petObject != null && this != null)
        {
            UnityEngine.Object skinMeshPrefab = GameFlow.SkinMeshBankManager.GetBankObject(_petInformation.SkinMeshName);

            if (skinMeshPrefab != null)
            {
                GameObject skinMeshGO = (GameObject)UnityEngine.Object.Instantiate(skinMeshPrefab);

                if (skinMeshGO != null)
                {
                    SkinnedMeshRenderer skinnedMeshRenderer = skinMeshGO.transform.GetComponentInChildren<SkinnedMeshRenderer>();

                    // If there is no SkinnedMeshRenderer anywhere in the instance's hierarchy,
                    // nothing is moved and SkinMesh stays needed.
                    if (skinnedMeshRenderer != null)
                    {
                        // GetComponentsInChildren includes the root itself. The root's parent is
                        // not the root, so only direct children pass the check, and each carries
                        // its whole subtree. Assigning parent keeps each child's world position.
                        Transform[] childrenTransforms = skinMeshGO.transform.GetComponentsInChildren<Transform>();

                        foreach (Transform trans in childrenTransforms)
                        {
                            if (trans.parent == skinMeshGO.transform)
                            {
                                trans.parent = _petObject.transform;
                            }
                        }

                        // The children were moved out first, so destroying the instance removes
                        // only its root.
                        UnityEngine.Object.Destroy(skinMeshGO);

                        RemovePartNeeded(PartsNeeded.SkinMesh);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when all three sound slots are marked.
    /// </summary>
    private bool AllSFXBankDownloaded()
    {
        foreach (bool dwnlded in _SFXBanksDownloaded.Values)
        {
            if (!dwnlded)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Uses the same matching as the animation callback. Every sound slot whose configured name
    /// equals bankName is marked, and once all three are marked the sounds are built.
    /// </summary>
    private void OnSFXBankDownloadedCB(string bankName)
    {
        if (bankName == _petInformation.SFXBankNameGlobal)
        {
            _SFXBanksDownloaded[BankType.Global] = true;
        }

        if (bankName == _petInformation.SFXBankNameSpecific)
        {
            _SFXBanksDownloaded[BankType.Specific] = true;
        }

        if (bankName == _petInformation.SFXBankNameAbility)
        {
            _SFXBanksDownloaded[BankType.Ability] = true;
        }

        if (AllSFXBankDownloaded())
        {
            InitializeSFXBanks();
        }
    }

    private bool AllVFXBankDownloaded()
    {
        foreach (bool dwnlded in _VFXBanksDownloaded.Values)
        {
            if (!dwnlded)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Handles two kinds of notice. A plain bank name means the bank object has loaded: the method
    /// subscribes itself to the bank's OnVFXDownloaded event, asks the bank to fetch its effects,
    /// and leaves the slot unmarked. A name with the VFXReady suffix is handled by the later
    /// branches, which unsubscribe and mark the slot. If the bank object cannot be found, its slot
    /// is marked at once, since no subscription was made.
    /// </summary>
    private void OnVFXBankDownloadedCB(string bankName)
    {
        if (bankName == _petInformation.VFXBankNameGlobal)
        {
            GameObject vfxBankGameObject = GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameGlobal);

            if (vfxBankGameObject != null)
            {
                VFXBank bank = vfxBankGameObject.GetComponent<VFXBank>();
                bank.OnVFXDownloaded += OnVFXBankDownloadedCB;
                bank.DownloadBankVFX();
            }
            else
            { 
                _VFXBanksDownloaded[BankType.Global] = true;
            }
        }

        // The extra check skips a slot that is already marked, so a repeated notice does not
        // subscribe and start the download again.
        if (bankName == _petInformation.VFXBankNameSpecific && !_VFXBanksDownloaded[BankType.Specific])
        {
            GameObject vfxBankGameObject = GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameSpecific);

            if (vfxBankGameObject != null)
            {
                VFXBank bank = vfxBankGameObject.GetComponent<VFXBank>();
                bank.OnVFXDownloaded += OnVFXBankDownloadedCB;
                bank.DownloadBankVFX();
            }
            else
            { 
                _VFXBanksDownloaded[BankType.Specific] = true;
            }
        }

        if (bankName == _petInformation.VFXBankNameAbility && !_VFXBanksDownloaded[BankType.Ability])
        {
            GameObject vfxAbilityBankGameObject = GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameAbility);

            if (vfxAbilityBankGameObject != null)
            {
                // The ability bank uses VFXAbilityBank rather than VFXBank, but follows the same
                // subscribe-then-download steps.
                VFXAbilityBank bank = vfxAbilityBankGameObject.GetComponent<VFXAbilityBank>();
                bank.OnVFXDownloaded += OnVFXBankDownloadedCB;
                bank.DownloadBankVFX();
            }
            else
            { 
                _VFXBanksDownloaded[BankType.Ability] = true;
            }
        }

        // Second phase: the suffixed name signals that the download has finished. The handler is
        // removed so that later events from the bank no longer reach this builder.
        if (bankName == _petInformation.VFXBankNameGlobal + "VFXReady")
        {
            GameObject vfxBankGameObject = GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameGlobal);

            if (vfxBankGameObject != null)
            {
                VFXBank bank = vfxBankGameObject.GetComponent<VFXBank>();
                bank.OnVFXDownloaded -= OnVFXBankDownloadedCB;
                _VFXBanksDownloaded[BankType.Global] = true;
            }
        }

        if (bankName == _petInformation.VFXBankNameSpecific + "VFXReady")
        {
            GameObject vfxBankGameObject = GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameSpecific);

            if (vfxBankGameObject != null)
            {
                VFXBank bank = vfxBankGameObject.GetComponent<VFXBank>();
                bank.OnVFXDownloaded -= OnVFXBankDownloadedCB;
                _VFXBanksDownloaded[BankType.Specific] = true;
            }
        }

        if (bankName == _petInformation.VFXBankNameAbility + "VFXReady")
        {
            GameObject vfxAbilityGameObject = GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameAbility);

            if (vfxAbilityGameObject != null)
            {
                VFXAbilityBank bank = vfxAbilityGameObject.GetComponent<VFXAbilityBank>();
                bank.OnVFXDownloaded -= OnVFXBankDownloadedCB;
                _VFXBanksDownloaded[BankType.Ability] = true;
            }
        }

        // The skin mesh bank has no second phase; its load alone marks the slot.
        if (bankName == _petInformation.SkinMeshBankName)
        {
            _VFXBanksDownloaded[BankType.SkinMesh] = true;
        }

        // The skin mesh is built before the effects because FillAbilityVFXDict looks up joints
        // among the pet object's children. Those children exist only after InitializeSkinMesh
        // moves them there.
        if (AllVFXBankDownloaded())
        {
            InitializeSkinMesh();
            InitializeVFXBanks();
        }
    }

    /// <summary>
    /// Attaches a ParticlesController, gathers effect prefabs by type from the global, ability and
    /// specific banks in that order, and registers each one with the controller under a per-type
    /// name.
    /// </summary>
    private void InitializeVFXBanks()
    {
        if (_partNeededList.Contains(PartsNeeded.VFXs) && _petObject != null)
        {
            // The controller is created before the fill calls because FillAbilityVFXDict registers
            // joint-bound prefabs on it.
            _particlesController = _petObject.AddComponent<ParticlesController>();
            _particlesController.PlayOnBackPlane = true;
            _particlesController.DeactivateOnOffscreen = false;

            if (_partNeededList.Contains(PartsNeeded.VFXs) &&
                _petObject != null &&
                _petInformation != null &&
                _particlesController != null)
            {
                Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>> VFXsDict = new Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>>();

                // Each bank is filled only if it is named. The && chain stops at the first
                // FillVFXDict that returns false (bank object or VFXBank component missing);
                // nothing is then registered and VFXs stays needed, so the ready callback does not
                // fire. FillAbilityVFXDict always returns true. The fill order sets the order
                // within each type's list.
                if ((string.IsNullOrEmpty(_petInformation.VFXBankNameGlobal) ||
                    FillVFXDict(VFXsDict, GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameGlobal))) &&
                    (string.IsNullOrEmpty(_petInformation.VFXBankNameAbility) ||
                    FillAbilityVFXDict(VFXsDict, GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameAbility))) &&
                    (string.IsNullOrEmpty(_petInformation.VFXBankNameSpecific) ||
                    FillVFXDict(VFXsDict, GameFlow.VFXBankManager.GetBank(_petInformation.VFXBankNameSpecific))))
                {
                    foreach (VFXInfo.VFXType vfxType in VFXsDict.Keys)
                    {
                        if (VFXsDict[vfxType] != null)
                        {
                            for (int i = 0; i < VFXsDict[vfxType].Count; ++i)
                            {
                                // The first prefab of a type is registered under the bare type
                                // name, and later ones get their index appended: three Hit prefabs
                                // become Hit, Hit1 and Hit2. Only the prefab's name is passed.
                                _particlesController.AddInterpretedFx(vfxType.ToString() + ((i > 0) ? i.ToString() : string.Empty), VFXsDict[vfxType][i].name);
                            }
                        }
                    }

                    RemovePartNeeded(PartsNeeded.VFXs);
                }
            }
        }
    }

    /// <summary>
    /// Adds the prefabs of every ability entry whose type matches the pet's ability. A prefab whose
    /// joint name is found under the pet object is also added to the controller's PrefabParticles
    /// and ParticlesJoints lists, always as a pair, so the two lists stay index-aligned. Returns
    /// true even when the pet has no ability or the bank is missing, so it never blocks effect
    /// setup.
    /// </summary>
    private bool FillAbilityVFXDict(Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>> dict, GameObject bankGO)
    {
        if (_petInformation.PetAbility != null &&
            bankGO != null)
        {
            VFXAbilityBank vfxAbilityBank = bankGO.GetComponent<VFXAbilityBank>();

            if (vfxAbilityBank != null)
            {
                foreach (PetAbilityVFXBankInfo bankInfo in vfxAbilityBank.BankList)
                {
                    if (bankInfo.AbilityType == _petInformation.PetAbility.AbilityParams.AbilityType)
                    {
                        foreach (VFXAbilityInfo vfxInfo in bankInfo.VFXs)
                        {
                            if (!dict.ContainsKey(vfxInfo.Type))
                            {
                                dict.Add(vfxInfo.Type, new List<UnityEngine.Object>());
                            }

                            dict[vfxInfo.Type].Add(vfxInfo.PrefabObject);

                            if (!string.IsNullOrEmpty(vfxInfo.JointToBePlayedOn))
                            {
                                // FindChild searches the pet object's transform by name, which is
                                // why the skin mesh children must already be attached.
                                Transform trans = _petObject.transform.FindChild(vfxInfo.JointToBePlayedOn);

                                if (trans != null)
                                {
                                    _particlesController.PrefabParticles.Add(vfxInfo.PrefabObject.name);
                                    _particlesController.ParticlesJoints.Add(trans);
                                }
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Appends each non-empty prefab list from the bank's ObjectMap under its type, after anything
    /// already gathered for that type. Returns true when the VFXBank component exists, even if
    /// every list is empty, and false when the bank object or component is missing.
    /// </summary>
    private bool FillVFXDict(Dictionary<VFXInfo.VFXType, List<UnityEngine.Object>> dict, GameObject bankGO)
    {
        if (bankGO != null)
        {
            VFXBank vfxBank = bankGO.GetComponent<VFXBank>();

            if (vfxBank != null)
            {
                foreach (VFXInfo.VFXType vfxType in vfxBank.ObjectMap.Keys)
                {
                    if (vfxBank.ObjectMap[vfxType] != null &&
                        vfxBank.ObjectMap[vfxType].Count > 0)
                    {
                        if (!dict.ContainsKey(vfxType))
                        {
                            dict.Add(vfxType, new List<UnityEngine.Object>());
                        }

                        dict[vfxType].AddRange(vfxBank.ObjectMap[vfxType]);
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds sounds the same way as effects: global, ability, then specific bank, each only if
    /// named. The chain stops at the first FillSFXDict that returns false, in which case nothing is
    /// registered and SFXs stays needed.
    /// </summary>
    private void InitializeSFXBanks()
    {
        if (_partNeededList.Contains(PartsNeeded.SFXs) && _petObject != null &&
                    _petInformation != null &&
                    _soundController != null)
        {
            Dictionary<SFXInfo.SFXType, List<UnityEngine.Object>> sfxDict = new Dictionary<SFXInfo.SFXType, List<UnityEngine.Object>>();

            if ((string.IsNullOrEmpty(_petInformation.SFXBankNameGlobal) ||
                FillSFXDict(sfxDict, GameFlow.SFXBankManager.GetBank(_petInformation.SFXBankNameGlobal))) &&
                (string.IsNullOrEmpty(_petInformation.SFXBankNameAbility) ||
                FillSFXAbilityDict(sfxDict, GameFlow.SFXBankManager.GetBank(_petInformation.SFXBankNameAbility))) &&
                (string.IsNullOrEmpty(_petInformation.SFXBankNameSpecific) ||
                FillSFXDict(sfxDict, GameFlow.SFXBankManager.GetBank(_petInformation.SFXBankNameSpecific))))
            {
                foreach (SFXInfo.SFXType sfxType in sfxDict.Keys)
                {
                    if (sfxDict[sfxType] != null)
                    {
                        for (int i = 0; i < sfxDict[sfxType].Count; ++i)
                        {
                            // Names follow the same bare-then-indexed scheme as effects. Entries
                            // that are not GameObjects are passed as null by the as cast.
                            _soundController.AddInterpretedFx(sfxType.ToString() + ((i > 0) ? i.ToString() : string.Empty), sfxDict[sfxType][i] as GameObject);
                        }
                    }
                }

                RemovePartNeeded(PartsNeeded.SFXs);
            }
        }
    }

    /// <summary>
    /// Converts each sound of every matching ability entry into an SFXInfo, then appends all of its
    /// PrefabObject entries under the converted type. Always returns true, so a missing ability
    /// bank never blocks sound setup.
    /// </summary>
    private bool FillSFXAbilityDict(Dictionary<SFXInfo.SFXType, List<UnityEngine.Object>> dict, GameObject bankGO)
    {
        if (_petInformation.PetAbility != null &&
            bankGO != null)
        {
            SFXAbilityBank sfxAbilityBank = bankGO.GetComponent<SFXAbilityBank>();

            if (sfxAbilityBank != null)
            {
                foreach (PetAbilitySFXBankInfo bankInfo in sfxAbilityBank.BankList)
                {
                    if (bankInfo.AbilityType == _petInformation.PetAbility.AbilityParams.AbilityType)
                    {
                        foreach (SFXAbilityInfo sfxInfo in bankInfo.SFXs)
                        {
                            SFXInfo newSFX = new SFXInfo(sfxInfo);
                            if (!dict.ContainsKey(newSFX.Type))
                            {
                                dict.Add(newSFX.Type, new List<UnityEngine.Object>());
                            }

                            dict[newSFX.Type].AddRange(newSFX.PrefabObject);
                        }
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Same contract as FillVFXDict, but for SFXBank: true when the component is found, and false
    /// when the bank object or component is missing.
    /// </summary>
    private bool FillSFXDict(Dictionary<SFXInfo.SFXType, List<UnityEngine.Object>> dict, GameObject bankGO)
    {
        if (bankGO != null)
        {
            SFXBank sfxBank = bankGO.GetComponent<SFXBank>();

            if (sfxBank != null)
            {
                foreach (SFXInfo.SFXType sfxType in sfxBank.ObjectMap.Keys)
                {
                    if (sfxBank.ObjectMap[sfxType] != null &&
                        sfxBank.ObjectMap[sfxType].Count > 0)
                    {
                        if (!dict.ContainsKey(sfxType))
                        {
                            dict.Add(sfxType, new List<UnityEngine.Object>());
                        }

                        dict[sfxType].AddRange(sfxBank.ObjectMap[sfxType]);

                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes a finished part from the list and, if it was the last one, announces the pet and
    /// releases the builder's references.
    /// </summary>
    private void RemovePartNeeded(PartsNeeded partNeeded)
    {
        if (_partNeededList.Contains(partNeeded))
        {
            _partNeededList.Remove(partNeeded);

            // When the list becomes empty, OnBecameVisible is sent to the pet object;
            // DontRequireReceiver means no error is raised if nothing handles it. Success is then
            // reported with the animation dictionary, and the callback and pet object are set to
            // null, so this happens once and later initializers stop at their _petObject checks.
            if (_partNeededList.Count == 0 && _petReadyCB != null)
            {
                _petObject.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
                _petReadyCB(true, _animInfoByType);
                _petReadyCB = null;
                _petObject = null;
            }
        }
        else
        {
            // Reached when a part is removed a second time or was never on the list.
            Debug.LogError("RemovePartNeeded : Trying to remove a part that is not in the part needed list: " + partNeeded.ToString());
        }
    }
}

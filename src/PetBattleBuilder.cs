/*
 * Assembles a battle pet on a given GameObject from downloadable banks (animations, a skinned
 * mesh, visual effects and sound effects) and reports through a callback when every part is in
 * place. The constructor attaches sound and animation controllers, asks the GameFlow bank managers
 * to load each named bank, and treats an empty bank name as already downloaded by calling the
 * matching handler directly. Each download handler sets a flag in its kind's bank dictionary, and
 * once every flag of that kind is true it runs the matching Initialize step. Each Initialize step
 * that succeeds removes its entry from the needed-parts list, and the removal that empties the
 * list fires the ready callback once with the collected animation tables.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetBattleBuilder
{
    /// <summary>
    /// Signature of the ready callback: on success it receives the pet information and both
    /// animation tables; on the constructor's failure path both dictionaries are null.
    /// </summary>
    public delegate void       OnPetBattleReadyDelegate(bool success, PetBattleInformation petInfo,
                                                        Dictionary<PetBattleArena.PetBattleGlobalType, List<PetAnimInfo>>    globalDict,
                                                        Dictionary<PetBattleArena.PetBattleAbilityIndex, List<PetAnimInfo>> abilityDict);
    /// <summary>
    /// Keys for the three per-kind download flag dictionaries below; each dictionary holds only the
    /// bank types its kind waits for.
    /// </summary>
    private enum BankType
    {
        Global,
        Ability,
        SkinMesh,
    }
    /// <summary>
    /// Sound waits on a global and an ability bank; InitializeSFXBanks runs only after both flags
    /// are true.
    /// </summary>
    private Dictionary<BankType, bool> _SFXBanksDownloaded = new Dictionary<BankType, bool> { { BankType.Global, false }, { BankType.Ability, false } };
    /// <summary>
    /// The skin mesh bank reports through the VFX handler, so VFX readiness waits on both the
    /// ability VFX bank and the skin mesh bank.
    /// </summary>
    private Dictionary<BankType, bool> _VFXBanksDownloaded = new Dictionary<BankType, bool> { { BankType.Ability, false }, { BankType.SkinMesh, false } };
    /// <summary>
    /// Animation waits on a global and an ability bank before InitializeAnimBank runs.
    /// </summary>
    private Dictionary<BankType, bool> _animBanksDownloaded = new Dictionary<BankType, bool> { { BankType.Global, false }, { BankType.Ability, false } };

    /// <summary>
    /// The four parts that must each be initialized before the pet counts as ready.
    /// </summary>
    private enum PartsNeeded
    {
        SkinMesh,
        Animations,
        VFXs,
        SFXs,
    };
    /// <summary>
    /// Filled with all four parts in the constructor and emptied by RemovePartNeeded; reaching zero
    /// entries triggers the ready callback.
    /// </summary>
    private List<PartsNeeded> _partNeededList = new List<PartsNeeded>();
    
    /// <summary>
    /// Global animation infos keyed by global type, holding only clips the animation controller
    /// accepted; handed to the ready callback.
    /// </summary>
    private Dictionary<PetBattleArena.PetBattleGlobalType, List<PetAnimInfo>> _animGlobalInfoByType = new Dictionary<PetBattleArena.PetBattleGlobalType, List<PetAnimInfo>>();
    /// <summary>
    /// Ability animation infos keyed by ability index, filled the same way as the global table.
    /// </summary>
    private Dictionary<PetBattleArena.PetBattleAbilityIndex, List<PetAnimInfo>> _animAbilityInfoByType = new Dictionary<PetBattleArena.PetBattleAbilityIndex, List<PetAnimInfo>>();
    
    private PetBattleInformation _petBattleInformation;
    private GameObject _petObject;
    /// <summary>
    /// Cleared after the success callback fires, so that callback runs at most once.
    /// </summary>
    private OnPetBattleReadyDelegate _petReadyCB;

    private SoundController _soundController;
    private AnimationController _animationController;
    private ParticlesController _particlesController;

    public PetBattleBuilder(GameObject petObject, PetBattleInformation petBattleInformation, OnPetBattleReadyDelegate petReadyCB)
    {
        _petObject = petObject;
        _petBattleInformation = petBattleInformation;
        _petReadyCB = petReadyCB;

        // The controllers are added as components on the pet object, and the information object
        // receives references so the caller can reach them after the build.
        _soundController = _petObject.AddComponent<SoundController>();
        _animationController = _petObject.AddComponent<AnimationController>();
        _petBattleInformation.PetBattleAnimController = _animationController;
        _petBattleInformation.PetBattleSoundController = _soundController;
        _petBattleInformation.PetBattleAnimController.GlobalAnimationVolume = 1.0f;
        
        // All four parts start as needed; each Initialize step checks this list first, so a part
        // already removed is not set up twice.
        _partNeededList.Add(PartsNeeded.SkinMesh);
        _partNeededList.Add(PartsNeeded.Animations);
        _partNeededList.Add(PartsNeeded.VFXs);
        _partNeededList.Add(PartsNeeded.SFXs);

        // Mock Download if bankname is null
        if (string.IsNullOrEmpty(_petBattleInformation.AnimBankNameGlobal)) { OnPetBattleAnimBankDownloadedCB(_petBattleInformation.AnimBankNameGlobal); }
        // The handler compares the incoming name with the configured one, so passing the same
        // empty value marks that optional bank as downloaded without a request.
        if (string.IsNullOrEmpty(_petBattleInformation.AnimBankNameAbility)) { OnPetBattleAnimBankDownloadedCB(_petBattleInformation.AnimBankNameAbility); }
        if (string.IsNullOrEmpty(_petBattleInformation.VFXBankNameAbility))  { OnPetBattleVFXBankDownloadedCB(_petBattleInformation.VFXBankNameAbility); }
        if (string.IsNullOrEmpty(_petBattleInformation.SFXBankNameGlobal))   { OnPetBattleSFXBankDownloadedCB(_petBattleInformation.SFXBankNameGlobal); }
        if (string.IsNullOrEmpty(_petBattleInformation.SFXBankNameAbility))  { OnPetBattleSFXBankDownloadedCB(_petBattleInformation.SFXBankNameAbility); }

        // Download
        bool bSucc = GameFlow.AnimationBankManager.LoadBank(_petBattleInformation.AnimBankNameGlobal, OnPetBattleAnimBankDownloadedCB)  &&
                     GameFlow.SkinMeshBankManager.LoadBank(_petBattleInformation.SkinMeshBankName, OnPetBattleVFXBankDownloadedCB)       &&
                     (string.IsNullOrEmpty(_petBattleInformation.AnimBankNameAbility) || GameFlow.AnimationBankManager.LoadBank(_petBattleInformation.AnimBankNameAbility, OnPetBattleAnimBankDownloadedCB) )  &&
                     (string.IsNullOrEmpty(_petBattleInformation.VFXBankNameAbility)  || GameFlow.VFXBankManager.LoadBank(_petBattleInformation.VFXBankNameAbility,  OnPetBattleVFXBankDownloadedCB) )  &&
                     (string.IsNullOrEmpty(_petBattleInformation.SFXBankNameGlobal)   || GameFlow.SFXBankManager.LoadBank(_petBattleInformation.SFXBankNameGlobal,   OnPetBattleSFXBankDownloadedCB) )  &&
                     (string.IsNullOrEmpty(_petBattleInformation.SFXBankNameAbility)  || GameFlow.SFXBankManager.LoadBank(_petBattleInformation.SFXBankNameAbility,  OnPetBattleSFXBankDownloadedCB) );
        
        // The && chain stops at the first LoadBank that returns false, so later banks are not
        // requested; an empty optional name counts as success without a request. The skin mesh
        // bank is loaded with the VFX handler as its callback.
        if(!bSucc)
        {
            Debug.LogError("Could not initialize a Pet because some prefab to download are missing.");
            // On failure the callback gets null tables and is not cleared.
            if (_petReadyCB != null) { _petReadyCB(false, _petBattleInformation, null, null); }
        }
    }

    //// ANIMATION 
    bool AllAnimationBankDownloaded()
    {
        // Returns true only when every flag in the animation dictionary is set, meaning both the
        // global and the ability entry.
        foreach(bool bankDownloaded in _animBanksDownloaded.Values)
        {
            if (!bankDownloaded) { return false; }
        }
        return true;
    }

    private void OnPetBattleAnimBankDownloadedCB(string bankName)
    {
        // Two separate ifs rather than else-if, so a name equal to both configured names sets both
        // flags in one call.
        if (bankName == _petBattleInformation.AnimBankNameGlobal) { _animBanksDownloaded[BankType.Global] = true; }
        if (bankName == _petBattleInformation.AnimBankNameAbility) { _animBanksDownloaded[BankType.Ability] = true; }
        if (AllAnimationBankDownloaded())
        {
            InitializeAnimBank();
        }
    }
    
    private void InitializeAnimBank()
    {
        // Requires Animations to still be needed, which keeps a repeated callback from adding a
        // second Animation component.
        if (_partNeededList.Contains(PartsNeeded.Animations) && _petObject != null && this != null && _animationController != null)
        {
            GameObject animBankGlobal  = GameFlow.AnimationBankManager.GetBank(_petBattleInformation.AnimBankNameGlobal);
            GameObject animBankAbility = GameFlow.AnimationBankManager.GetBank(_petBattleInformation.AnimBankNameAbility);
            // Ability animations are loaded only inside this branch, so they are skipped whenever
            // the global bank object is missing.
            if(animBankGlobal != null)
            {
                PetBattleAnimationBank animBank = animBankGlobal.GetComponent<PetBattleAnimationBank>();
                if (animBank != null)
                {
                    // The Animation component is added and registered before any clips, since
                    // AddBankAnimations feeds clips through the animation controller.
                    _petObject.AddComponent<Animation>();
                    _animationController.RegisterAnimation(_petObject.animation);
                    AddBankAnimations(animBank);
                    // Animations is removed right after the global clips are added, ahead of the
                    // ability clips below.
                    RemovePartNeeded(PartsNeeded.Animations);
                }
                if (animBankAbility != null)
                {
                    PetBattleAbilityAnimationBank abilityAnimBank = animBankAbility.GetComponent<PetBattleAbilityAnimationBank>();
                    if (abilityAnimBank != null)
                    {
                        AddBankAnimations(abilityAnimBank);
                    }
                }
            }
        }
    }

    private void AddBankAnimations( PetBattleAbilityAnimationBank petAnimationBank )
    {
        // Each ability animation is wrapped in a new PetAnimInfo and filed under its bank entry's
        // ability index.
        foreach (PetBattleAbilityAnimationBankInfo abilty in petAnimationBank.BankList)
        {
            foreach (PetAbilityAnimInfo anim in abilty.Animations)
            {
                AddAbilityAnimInfos( abilty.AbilityIndex, new PetAnimInfo( anim ) );
            }
        }
    }

    private void AddBankAnimations( PetBattleAnimationBank petAnimationBank )
    {
        // Global entries are passed through as they are, filed under each bank entry's global
        // type.
        foreach (PetBattleAnimationBankInfo eventAnim in petAnimationBank.BankList)
        {
            foreach (PetAnimInfo anim in eventAnim.Animations)
            {
                AddGlobalAnimInfos(eventAnim.GlobalType, anim);
            }
        }
    }

    private void AddGlobalAnimInfos(PetBattleArena.PetBattleGlobalType globalType, PetAnimInfo animInfo)
    {
        // Infos without a clip are skipped and recorded nowhere.
        if (animInfo != null && animInfo.Animation != null)
        {
            int i = 1;
            string name = animInfo.Type.ToString();
            // Finds a free clip name: with type T, the first try is "T", and if that is taken the
            // loop tries "T1", "T2" and so on until the controller reports the name unused.
            while(_animationController.AnimationClipAdded(name))
            {
                name = animInfo.Type.ToString() + i.ToString();
                ++i;
            }
            bool worked = _animationController.AddAnim(animInfo.Animation, name, animInfo.Animation.wrapMode);
            // The info is recorded only when the controller accepted the clip, so the table never
            // lists a clip that failed to register.
            if(worked)
            {
                if(!_animGlobalInfoByType.ContainsKey(globalType))
                {
                    List<PetAnimInfo> animList = new List<PetAnimInfo>();
                    animList.Add(animInfo);
                    _animGlobalInfoByType.Add(globalType, animList);
                }
                else
                {
                    _animGlobalInfoByType[globalType].Add(animInfo);
                }
            }
        }
    }

    private void AddAbilityAnimInfos(PetBattleArena.PetBattleAbilityIndex abilityIndex, PetAnimInfo animInfo)
    {
        if (animInfo != null && animInfo.Animation != null)
        {
            int i = 1;
            // The first name tried is the ability index's name followed by the type's name, for
            // example "AT" for index A and type T.
            string name = abilityIndex.ToString() + animInfo.Type.ToString();
            while (_animationController.AnimationClipAdded(name))
            {
                // Fallback names drop the index prefix and become "T1", "T2" and so on, checked
                // against all clips already added.
                name = animInfo.Type.ToString() + i.ToString();
                ++i;
            }
            bool worked = _animationController.AddAnim(animInfo.Animation, name, animInfo.Animation.wrapMode);
            if (worked)
            {
                // Lists are created on first use per ability index, and later infos for the same
                // index are appended in bank order.
                if (!_animAbilityInfoByType.ContainsKey(abilityIndex))
                {
                    List<PetAnimInfo> animList = new List<PetAnimInfo>();
                    animList.Add(animInfo);
                    _animAbilityInfoByType.Add(abilityIndex, animList);
                }
                else
                {
                    _animAbilityInfoByType[abilityIndex].Add(animInfo);
                }
            }
        }
    }

    //// INIT PARTS

    private void InitializeSkinMesh()
    {
        // Runs only while SkinMesh is still needed and the pet object has not been released by the
        // ready callback.
        if (_partNeededList.Contains(PartsNeeded.SkinMesh) && _petObject != null && this != null )
        {
            Object skinMeshBank = GameFlow.SkinMeshBankManager.GetBankObject(_petBattleInformation.SkinMeshName);
            if(skinMeshBank != null)
            {
                // The cast assumes the bank object is a GameObject prefab.
                GameObject skinMesh = (GameObject)Object.Instantiate(skinMeshBank);
                if (skinMesh != null)
                {
                    SkinnedMeshRenderer skinnedMesh = skinMesh.transform.GetComponentInChildren<SkinnedMeshRenderer>();
                    // Without a SkinnedMeshRenderer the part is not removed, so the pet never
                    // reports ready.
                    if (skinnedMesh != null)
                    {
                        Transform[] transforms = skinMesh.transform.GetComponentsInChildren<Transform>();
                        // GetComponentsInChildren also returns the instance root and deeper
                        // descendants; only direct children match the parent test, and
                        // grandchildren move along with them.
                        foreach (Transform t_ in transforms)
                        {
                            if (t_.parent == skinMesh.transform)
                            {
                                t_.parent = _petObject.transform;
                            }
                        }
                        // Destroying the emptied instance root leaves the moved children alive,
                        // since they now belong to the pet object.
                        Object.Destroy(skinMesh);
                        RemovePartNeeded(PartsNeeded.SkinMesh);
                    }
                }
            }
        }
    }

    //// SOUND
    bool AllSFXBankDownloaded()
    {
        // True only when both the global and the ability SFX flags are set.
        foreach(bool bankDownloaded in _SFXBanksDownloaded.Values)
        {
            if (!bankDownloaded) { return false; }
        }
        return true;
    }
    private void OnPetBattleSFXBankDownloadedCB(string bankName)
    {
        // Same matching rule as the animation handler: an empty configured name is satisfied by
        // the constructor's direct call.
        if (bankName == _petBattleInformation.SFXBankNameGlobal) { _SFXBanksDownloaded[BankType.Global] = true; }
        if (bankName == _petBattleInformation.SFXBankNameAbility) { _SFXBanksDownloaded[BankType.Ability] = true; }
        if (AllSFXBankDownloaded())
        {
            InitializeSFXBanks();
        }
    }

    //// VFX
    bool AllVFXBankDownloaded()
    {
        foreach (bool bankDownloaded in _VFXBanksDownloaded.Values)
        {
            if (!bankDownloaded) { return false; }
        }
        return true;
    }
    private void OnPetBattleVFXBankDownloadedCB(string bankName)
    {
        // This handler serves three kinds of names: the ability VFX bank name, that name plus
        // "VFXReady", and the skin mesh bank name.
        Debug.Log("OnPetBattleVFXBankDownloadedCB bankName="+bankName);
        // On first arrival of the ability bank, the bank's own VFX download starts before the flag
        // is set; the flag test keeps a repeat arrival from subscribing twice.
        if (bankName == _petBattleInformation.VFXBankNameAbility && !_VFXBanksDownloaded[BankType.Ability])
        {
            GameObject bankGO = GameFlow.VFXBankManager.GetBank(_petBattleInformation.VFXBankNameAbility);
            if( bankGO != null)
            {
                VFXPetBattleAbilityBank bank = bankGO.GetComponent<VFXPetBattleAbilityBank>();
                // The bank reports back through this same handler, which ends up in the "VFXReady"
                // branch below.
                bank.OnVFXDownloaded += OnPetBattleVFXBankDownloadedCB;
                bank.DownloadBankVFX();
            }
            else
            {
                // With no bank object there is nothing further to wait for, so the flag is set at
                // once.
                _VFXBanksDownloaded[BankType.Ability] = true;
            }
        }

        // The "VFXReady" suffix marks the end of the bank's own VFX download; the handler
        // unsubscribes and only then marks the ability bank done.
        if (bankName == _petBattleInformation.VFXBankNameAbility + "VFXReady")
        {
            GameObject bankGO = GameFlow.VFXBankManager.GetBank(_petBattleInformation.VFXBankNameAbility);
            if( bankGO != null)
            {
                VFXPetBattleAbilityBank bank = bankGO.GetComponent<VFXPetBattleAbilityBank>();
                bank.OnVFXDownloaded -= OnPetBattleVFXBankDownloadedCB;
                _VFXBanksDownloaded[BankType.Ability] = true;
            }
        }

        if (bankName == _petBattleInformation.SkinMeshBankName) { _VFXBanksDownloaded[BankType.SkinMesh] = true; }
        if (AllVFXBankDownloaded())
        {
            // The skin mesh is built first so its joints are under the pet object when
            // FillAbilityVFXDict looks them up by name.
            InitializeSkinMesh();
            InitializeVFXBanks();
        }
    }

    
    void InitializeVFXBanks()
    {
        // The ParticlesController is added only while VFXs is still needed, so a repeated call
        // does not stack controllers.
        if (_partNeededList.Contains(PartsNeeded.VFXs) && _petObject != null)
        {
            {
                _particlesController = _petObject.AddComponent<ParticlesController>();
                _petBattleInformation.PetBattleParticlesController = _particlesController;
                _particlesController.PlayOnBackPlane = true;
                _particlesController.DeactivateOnOffscreen = false;
                _particlesController.Apply90DegreeRotationToParent = false;
            }

            // An empty ability VFX bank name leaves the dictionary empty; nothing is registered
            // but VFXs is still removed.
            if (_partNeededList.Contains(PartsNeeded.VFXs) && _petObject != null && _petBattleInformation != null && _particlesController != null)
            {
                Dictionary<VFXInfo.VFXType, List<Object>> objectsByType = new Dictionary<VFXInfo.VFXType, List<Object>>();
                bool bValid = true;
                if (!string.IsNullOrEmpty(_petBattleInformation.VFXBankNameAbility)) { bValid = FillAbilityVFXDict(objectsByType, GameFlow.VFXBankManager.GetBank(_petBattleInformation.VFXBankNameAbility)); }
                if (bValid)
                {
                    foreach (VFXInfo.VFXType elem in objectsByType.Keys)
                    {
                        if (objectsByType[elem] != null)
                        {
                            for (int i = 0; i < objectsByType[elem].Count; ++i)
                            {
                                // Registers each prefab by name under its type, with a suffix from
                                // the second onward: three prefabs of type T become "T", "T1" and
                                // "T2".
                                _particlesController.AddInterpretedFx(elem.ToString() + (i > 0 ? i.ToString() : string.Empty), objectsByType[elem][i].name);
                            }
                        }
                    }
                    RemovePartNeeded(PartsNeeded.VFXs);
                }
            }
        }
    }

    private bool FillAbilityVFXDict(Dictionary<VFXInfo.VFXType, List<Object>> dict, GameObject bankGO)
    {
        if (bankGO != null)
        {
            VFXPetBattleAbilityBank abilityBank = bankGO.GetComponent<VFXPetBattleAbilityBank>();
            if (abilityBank != null)
            {
                foreach (PetBattleAbilityVFXBankInfo abilityVFX in abilityBank.BankList)
                {
                    foreach (VFXAbilityInfo vfx in abilityVFX.VFXs)
                    {
                        // Prefabs are grouped by VFX type across all abilities in bank order,
                        // which sets the suffix numbers used during registration.
                        if (!dict.ContainsKey(vfx.Type))
                        {
                            dict.Add(vfx.Type, new List<Object>());
                        }
                        dict[vfx.Type].Add(vfx.PrefabObject);
                        if (!string.IsNullOrEmpty(vfx.JointToBePlayedOn))
                        {
                            // The joint is looked up by name under the pet's transform; a name
                            // that finds no transform leaves the effect out of the joint lists.
                            Transform jointToPlayOn = _petObject.transform.FindChild(vfx.JointToBePlayedOn);
                            if (jointToPlayOn!= null)
                            {
                                // PrefabParticles and ParticlesJoints are appended together, so
                                // entry i of one pairs with entry i of the other.
                                _particlesController.PrefabParticles.Add(vfx.PrefabObject.name);
                                _particlesController.ParticlesJoints.Add(jointToPlayOn);
                            }
                        }
                    }
                }
            }
        }
        // Returns true in every case, including a missing bank object or component.
        return true;
    }

    private bool FillVFXDict(Dictionary<VFXInfo.VFXType, List<Object>> dict, GameObject bankGO)
    {
        if (bankGO != null)
        {
            VFXBank vfxBank = bankGO.GetComponent<VFXBank>();
            if (vfxBank != null)
            {
                foreach (VFXInfo.VFXType elem in vfxBank.ObjectMap.Keys)
                {
                    // Null or empty lists are skipped; prefabs of a type already in the dictionary
                    // are appended after the existing ones.
                    if (vfxBank.ObjectMap[elem] != null && vfxBank.ObjectMap[elem].Count > 0)
                    {
                        if (!dict.ContainsKey(elem))
                        {
                            dict.Add(elem, new List<Object>());
                        }
                        dict[elem].AddRange(vfxBank.ObjectMap[elem]);
                    }
                }
                // True only when both the bank object and its VFXBank component exist; the
                // dictionary may still come back empty.
                return true;
            }
        }
        return false;
    }

    void InitializeSFXBanks()
    {
        if (_partNeededList.Contains(PartsNeeded.SFXs) && _petObject != null && _petBattleInformation != null && _soundController != null)
        {
            // Keys are type names as strings, so global and ability entries whose type names print
            // the same share one list.
            Dictionary<string, List<Object>> objectsByType = new Dictionary<string, List<Object>>();
            bool bValid = true;
            // The global bank is merged first, so its sounds take the lower suffixes: two global
            // and one ability entry under key K become "K", "K1" and "K2".
            if (!string.IsNullOrEmpty(_petBattleInformation.SFXBankNameGlobal)) { bValid = FillSFXDict(objectsByType, GameFlow.SFXBankManager.GetBank(_petBattleInformation.SFXBankNameGlobal)); }
            if (bValid)
            {
                // If either fill reports failure, nothing is registered and SFXs stays in the
                // needed list.
                bValid = string.IsNullOrEmpty(_petBattleInformation.SFXBankNameAbility) || FillSFXAbilityDict(objectsByType, GameFlow.SFXBankManager.GetBank(_petBattleInformation.SFXBankNameAbility));
                if (bValid)
                {
                    foreach (string elem in objectsByType.Keys)
                    {
                        if (objectsByType[elem] != null)
                        {
                            for (int i = 0; i < objectsByType[elem].Count; ++i)
                            {
                                // Entries that are not GameObjects reach the controller as null
                                // because of the as cast.
                                _soundController.AddInterpretedFx(elem + (i > 0 ? i.ToString() : string.Empty), objectsByType[elem][i] as GameObject);
                            }
                        }
                    }
                    RemovePartNeeded(PartsNeeded.SFXs);
                }
            }
            // Set whenever the guard passes, whether or not the banks were valid.
            _soundController.PlayOnlyInFOV = false;
        }
    }

    private bool FillSFXAbilityDict(Dictionary<string, List<Object>> dict, GameObject bankGO)
    {
        if (bankGO != null)
        {
            SFXPetBattleAbilityBank abilityBank = bankGO.GetComponent<SFXPetBattleAbilityBank>();
            if (abilityBank != null)
            {
                foreach (PetBattleAbilitySFXBankInfo abilitySFX in abilityBank.BankList)
                {
                    foreach (SFXAbilityInfo tsfx in abilitySFX.SFXs)
                    {
                        // Each ability entry is wrapped in an SFXInfo, and all of its prefab
                        // objects are appended under its type name.
                        SFXInfo sfx = new SFXInfo(tsfx);
                        if (!dict.ContainsKey(sfx.Type.ToString()))
                        {
                            dict.Add(sfx.Type.ToString(), new List<Object>());
                        }
                        dict[sfx.Type.ToString()].AddRange(sfx.PrefabObject);
                    }
                }
            }
        }
        // Always true, even when the bank object or its component is missing.
        return true;
    }

    private bool FillSFXDict(Dictionary<string, List<Object>> dict, GameObject bankGO)
    {
        if (bankGO != null)
        {
            SFXPetBattleBank sfxBank = bankGO.GetComponent<SFXPetBattleBank>();
            if (sfxBank != null)
            {
                foreach (PetBattleArena.PetBattleGlobalType elem in sfxBank.ObjectMap.Keys)
                {
                    // Empty or null lists are skipped, so a global type with no sounds gets no
                    // key.
                    if (sfxBank.ObjectMap[elem] != null && sfxBank.ObjectMap[elem].Count > 0)
                    {
                        if (!dict.ContainsKey(elem.ToString()))
                        {
                            dict.Add(elem.ToString(), new List<Object>());
                        }
                        dict[elem.ToString()].AddRange(sfxBank.ObjectMap[elem]);
                    }
                }
                // Returns false only when the bank object or its SFXPetBattleBank component is
                // missing, which stops InitializeSFXBanks from registering anything.
                return true;
            }
        }
        return false;
    }

    private void RemovePartNeeded(PartsNeeded partNeeded)
    {
        Debug.Log("RemovePartNeeded" + partNeeded.ToString());

        // Removing a part that is not listed logs an error and changes nothing, so the callback
        // cannot fire twice through repeated removals.
        if (_partNeededList.Contains(partNeeded))
        {
            _partNeededList.Remove(partNeeded);
            Debug.Log("RemovePartNeeded partsLeft:" + _partNeededList.Count);
            for (int i = 0; i < _partNeededList.Count; ++i)
            {
                Debug.Log("Part " + i + " Left: " + _partNeededList[i]);
            }
            if (_partNeededList.Count == 1)
                Debug.Log("RemovePartNeeded LastPart:" + _partNeededList[0]);
            // The final removal fires the ready path only if a callback is still set.
            if (_partNeededList.Count == 0 && _petReadyCB != null)
            {
                // DontRequireReceiver keeps SendMessage from logging an error when no component on
                // the pet handles OnBecameVisible.
                _petObject.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
                _petReadyCB(true, _petBattleInformation, _animGlobalInfoByType, _animAbilityInfoByType);
                _petReadyCB = null;
                // Releasing the pet object makes later Initialize calls stop at their null checks.
                _petObject = null;
            }
        }
        else
        {
            Debug.LogError("RemovePartNeeded : Trying to remove a part that is not in the part needed list: " + partNeeded.ToString());
        }
    }
}

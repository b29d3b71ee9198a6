/*
 * Tracks the status effects applied to one avatar, keyed by effect type with possibly several
 * stacked instances per type, and keeps the party UI status zone and the hotbar in step with them.
 * A start or stop sync event enters through ApplyStatusEffect, which downloads the effect's
 * bundle. OnStatusEffectDownloaded then lets NewStatusEffect either update or remove stored
 * entries in place, or return a new entry, which OnBuffItemDownloaded spawns and stores. For each
 * type, GetRunningEffect picks the one instance whose value feeds the stat totals and whose icon
 * the UI shows, and that choice is recomputed on every add and removal. UpdateStatusEffects
 * expires finished entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

public class StatusEffectsManager : CharacterStatsManager
{
    /// <summary>
    /// Owner of these effects: its CharacterName selects the party UI zone, and its game object is
    /// passed to StatusEffectHit as the target.
    /// </summary>
    protected AvatarController _avatarController = null;

    /// <summary>
    /// Stacked instances per effect type. OnBuffItemDownloaded creates a key on its first add and
    /// RemoveStatusEffect drops the key once its list empties, so through this class a present key
    /// has at least one entry; IsEffectRunning relies on that.
    /// </summary>
    protected Dictionary<A2m.Server.ItemEffectType, List<EffectDefines.AppliedStatusEffect>> _effects = new Dictionary<A2m.Server.ItemEffectType, List<EffectDefines.AppliedStatusEffect>>();

    public StatusEffectsManager(AvatarController avatarController) : base(avatarController.CharacterName)
    {
        _avatarController = avatarController;
    }

    /// <summary>
    /// Exposes the live dictionary, not a copy; changes made through it skip the UI and hotbar
    /// updates done by the methods here.
    /// </summary>
    public Dictionary<A2m.Server.ItemEffectType, List<EffectDefines.AppliedStatusEffect>> Effects
    {
        get { return _effects; }
    }

    /// <summary>
    /// Counts individual instances across all types, so two stacked effects of one type count as 2.
    /// </summary>
    public int GetEffectCount()
    {
        int count = 0;

        foreach (KeyValuePair<A2m.Server.ItemEffectType, List<EffectDefines.AppliedStatusEffect>> pair in _effects)
        {
            count += pair.Value.Count;
        }

        return count;
    }

    /// <summary>
    /// Checks only that the type has a list, not the state of any instance in it.
    /// </summary>
    public bool IsEffectRunning(A2m.Server.ItemEffectType effectType)
    {
        return _effects.ContainsKey(effectType);
    }

    /// <summary>
    /// The instance is searched only in the list for its own effectType, so it is found only if
    /// that field still matches the key it was stored under.
    /// </summary>
    public bool IsEffectRunning(EffectDefines.AppliedStatusEffect effect)
    {
        A2m.Server.ItemEffectType effectType = effect.effectType;
        if (_effects.ContainsKey(effectType))
        {
            return _effects[effectType].Contains(effect);
        }
        return false;
    }

    /// <summary>
    /// Picks the instance that drives the icon and the stat value. The highest effectValue wins; on
    /// a tie, the one with more TimeLeft wins, or, when the current best has a positive tick count,
    /// the one with more ticks. For values 5 (8s left), 7 (2s left), 7 (6s left) the walk keeps 5,
    /// then 7 with 2s, then 7 with 6s. Returns null when the type has no list.
    /// </summary>
    public EffectDefines.AppliedStatusEffect GetRunningEffect(A2m.Server.ItemEffectType effectType)
    {
        // Seeded with the minimum so the first instance examined normally becomes the best.
        int runningBiggestValue = int.MinValue;
        float runningBiggestValueTimeLeft = int.MinValue;
        int runningBiggestValueTickCount = int.MinValue;

        EffectDefines.AppliedStatusEffect runningEffect = null;

        if (_effects.ContainsKey(effectType))
        {
            foreach (EffectDefines.AppliedStatusEffect effect in _effects[effectType])
            {
                if (effect.effectValue > runningBiggestValue || (effect.effectValue == runningBiggestValue && (effect.TimeLeft > runningBiggestValueTimeLeft || (runningBiggestValueTickCount > 0 && effect.ticks > runningBiggestValueTickCount))))
                {
                    runningBiggestValue = effect.effectValue;
                    runningBiggestValueTimeLeft = effect.TimeLeft;
                    runningBiggestValueTickCount = effect.ticks;
                    runningEffect = effect;
                }
            }
        }

        return runningEffect;
    }

    /// <summary>
    /// Zero when no instance of the type is stored, so absent buffs add nothing to the totals
    /// computed below.
    /// </summary>
    public int GetEffectValue(A2m.Server.ItemEffectType effectType)
    {
        EffectDefines.AppliedStatusEffect runningEffect = GetRunningEffect(effectType);

        return ((runningEffect != null) ? runningEffect.effectValue : 0);
    }

    /// <summary>
    /// Entry point for both synced starts and stops. Nothing happens unless the avatar accepts the
    /// event and the type has a registered prefab name that resolves to asset info; the sync event
    /// travels as the download callback's data and comes back in OnStatusEffectDownloaded.
    /// </summary>
    public void ApplyStatusEffect(StatusEffect_SyncEvent syncEvent)
    {
        if (_avatarController != null && _avatarController.CanApplyEffect(syncEvent) && GameFlow.StatusEffects.EffectList.ContainsKey(syncEvent.EffectType))
        {
            // Trying to load the statuseffect with bundle
            if (GameFlow.StatusEffects.EffectList[syncEvent.EffectType] != null)
            {
                AssetInfo info = GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects[GameFlow.StatusEffects.EffectList[syncEvent.EffectType]];

                if (info != null)
                {
                    GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnStatusEffectDownloaded), syncEvent, info.Name, false);
                }
            }
        }
    }

    /// <summary>
    /// Runs once the effect's bundle is ready. A null from NewStatusEffect means the event was
    /// handled against stored entries or ignored; otherwise the new entry goes to
    /// OnBuffItemDownloaded, either directly or after its item bundle loads.
    /// </summary>
    public void OnStatusEffectDownloaded(string prefabName, object data)
    {
        StatusEffect_SyncEvent syncEvent = (StatusEffect_SyncEvent)data;

        EffectDefines.AppliedStatusEffect effect = NewStatusEffect(syncEvent);
        if (effect != null)
        {
            // Item-bound effects first load the bundle named by PrefabFrom so the item's FX, icon
            // or pet ability can override the status effect defaults.
            if (effect.isItemEffect)
            {
                //Trying to load the effect (for buff items) with bundle
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnBuffItemDownloaded), effect, syncEvent.PrefabFrom, false);
            }
            else
            {
                // A null prefab name skips the override block in OnBuffItemDownloaded, so the
                // status effect prefab keeps its own settings.
                OnBuffItemDownloaded(null, effect);
            }
            // Hotbars may need to be refreshed.
            if (GetCharacterData() != null)
            {
                // This runs right after the download is started, so for item effects it may come
                // before the entry is actually stored.
                GameGlobals.HotbarHandler.OnHotbarUpdate(GetCharacterData().Hotbar);
            }
        }
    }

    /// <summary>
    /// Turns a sync event into either a new entry for the caller to add, or null after handling the
    /// event in place: refreshing, re-ticking or removing stored entries, toggling the logout safe
    /// zone, or rejecting a second infinite effect.
    /// </summary>
    private EffectDefines.AppliedStatusEffect NewStatusEffect(StatusEffect_SyncEvent syncEvent)
    {
        EffectDefines.AppliedStatusEffect effectToApply = new EffectDefines.AppliedStatusEffect();
        effectToApply.clientSyncId = syncEvent.ClientSyncId;
        effectToApply.statusEffectController = null; // Will be assigned on StatusEffectHitDown
        effectToApply.effectType = syncEvent.EffectType;
        effectToApply.effectValue = syncEvent.EffectValue;
        effectToApply.prefabFrom = syncEvent.PrefabFrom;
        effectToApply.isPremium = syncEvent.IsPremium;
        effectToApply.duration = syncEvent.Duration; // assume -1 if not specified
        effectToApply.startTime = syncEvent.TriggerTime;
        effectToApply.tickBased = !(effectToApply.ticks == 0);
        effectToApply.ticks = syncEvent.Ticks;

        // A source prefab may name an item whose data replaces the synced duration and supplies a
        // tick total.
        if (!string.IsNullOrEmpty(syncEvent.PrefabFrom))
        {
            A2m.Server.ItemDescription item = GameGlobals.ItemHandler.GetItemFromPrefabName(syncEvent.PrefabFrom);

            if (item != null)
            {
                effectToApply.isItemEffect = true;

                int duration = 0;
                int totalTicks = 0;

                // Pet abilities take duration and hit count from the ability data of the item; for
                // other items totalTicks stays 0.
                if (item.CategoryId == ItemCategory.Pet)
                {
                    PetDefines.PetAbilityParams p = GameFlow.PetAbilitiesXML.GetAbilityData(item.ItemId);
                    duration = (int)p.Duration;
                    totalTicks = p.HitCount;
                }
                else
                {
                    // The effect is associated with a buff item, put data in.
                    A2m.Server.ItemEffect itemEffect = item.ItemEffects.Find(e => e.Type == syncEvent.EffectType);

                    // Find returns null if the item has no effect of this type; the synced
                    // duration is then used.
                    duration = (itemEffect != null) ? itemEffect.Duration : syncEvent.Duration;
                }
                effectToApply.duration = duration;
                // Back-dates the start so the part of the full duration already used up counts as
                // elapsed: an item duration of 60 with 45 synced gives startTime = now - 15.
                effectToApply.startTime = Clock.time - (duration - syncEvent.Duration);
                effectToApply.ticks = syncEvent.Ticks;
                effectToApply.totalTicks = totalTicks;
                // tickBased is true exactly when the synced tick count is nonzero.
                effectToApply.tickBased = !(effectToApply.ticks == 0);
            }
            else if (syncEvent.EffectType == ItemEffectType.RevealActor && syncEvent.PrefabFrom.Length > 4)
            {
                // Without a matching item, a RevealActor event whose PrefabFrom is longer than
                // four characters is still marked as an item effect, starting now with the synced
                // duration and no ticks, so OnStatusEffectDownloaded still loads a bundle named by
                // PrefabFrom.
                effectToApply.isItemEffect = true;
                effectToApply.duration = syncEvent.Duration;
                effectToApply.startTime = Clock.time;
                effectToApply.tickBased = false;
            }

            // Set up the warning time (we blink when ending).
            if (syncEvent.EffectType == ItemEffectType.Freeze)
            {
                // A synced duration of 10 gives a warning time of 8, two before the end.
                effectToApply.warningTime = (int)(syncEvent.Duration - 2);
            }
        }
        // Logout spot
        if (syncEvent.EffectType == ItemEffectType.Logout && effectToApply.duration == -1)
        {
            // An infinite Logout event yields no entry; its Start flag only sets the avatar's
            // water safe zone, on for a start and off for a stop.
            _avatarController.WaterSafeZone = syncEvent.Start;

            return null;
        }

        // only add statuseffects once
        // only start one infinite statuseffect
        // remove old statuseffects
        // these are temporary solutions until the backend serves us better data
        // and doesn't send duplicate statuseffects
        if (syncEvent.Start)
        {
            // **** BARRIER (-1) : if the effect to apply is a localized infinite effect and there's already 1 is running, stop here
            if (effectToApply.duration == -1 && _effects.ContainsKey(syncEvent.EffectType))
            {
                // Any stored infinite instance blocks another infinite one of the same type,
                // whatever its source prefab.
                foreach (EffectDefines.AppliedStatusEffect effect in _effects[syncEvent.EffectType])
                {
                    if (effect.duration == -1)
                    {
                        return null;
                    }
                }
            }
            // The first stored instance that matches decides the outcome, and for each entry a
            // prefab match is tested before a sync id match, so list order matters.
            if (_effects.ContainsKey(syncEvent.EffectType))
            {
                foreach (EffectDefines.AppliedStatusEffect effect in _effects[syncEvent.EffectType])
                {
                    // **** same prefab = same effect -> refresh the running one
                    if (effect.prefabFrom == syncEvent.PrefabFrom)
                    {
                        // A refresh keeps the stored object with its ticks and controller and
                        // back-dates startTime with the same arithmetic used for a new entry.
                        effect.duration = effectToApply.duration;
                        effect.startTime = Clock.time - (effectToApply.duration - syncEvent.Duration);

                        UpdateEffectFromUI(effect);

                        // For these two types the refresh also yields a fresh entry, so a second
                        // instance is stacked next to the refreshed one.
                        if(effectToApply.effectType == ItemEffectType.TransferDamage || effectToApply.effectType == ItemEffectType.RevealActor)
                        {
                            return effectToApply;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    // **** if the syncEvent is a periodically updated statuseffect (ex: Slaves hit indicator), apply it if there's one running
                    else if (effect.clientSyncId == syncEvent.ClientSyncId)
                    {
                        // Same sync id but another prefab: the event only updates the tick count
                        // of the stored entry.
                        effect.ticks = syncEvent.Ticks;

                        if (effect.ticks > 0)
                        {
                            A2m.Server.ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromPrefabName(effect.prefabFrom);

                            // Only a SlaveController owner carries pet information.
                            PetInformation pi = (_avatarController is SlaveController) ? ((SlaveController)_avatarController).PetInformation : null;

                            // The pet's ability state is updated only when the entry's source item
                            // is that pet's own item.
                            if (pi != null && itemDescription != null && itemDescription.ItemId == pi.ItemId)
                            {
                                if (pi.AbilityState != null)
                                {
                                    pi.AbilityState.UpdateEffect(effect);
                                }
                            }
                            UpdateEffectFromUI(effect);
                        }
                        else
                        {
                            // At zero or fewer ticks only the icon is removed; the entry itself
                            // stays in _effects.
                            RemoveEffectFromUI(effect);
                        }
                        return null;
                    }
                }
            }
            // No stored instance matched, so the caller receives the new entry to add.
            return effectToApply;
        }
        else
        {
            if (_effects.ContainsKey(syncEvent.EffectType))
            {
                // Stop event: a zero sync id on either side acts as a wildcard, so a stop with id
                // 0 removes every instance of the type, premium ones included.
                List<EffectDefines.AppliedStatusEffect> effectsToRemove = _effects[syncEvent.EffectType];

                int i = 0;
                while (i < effectsToRemove.Count)
                {
                    if (effectsToRemove[i].clientSyncId == 0 || syncEvent.ClientSyncId == 0 || effectsToRemove[i].clientSyncId == syncEvent.ClientSyncId)
                    {
                        // i is not advanced after a removal because RemoveAt shifts the next entry
                        // into slot i; if the list empties, the key is dropped, but this local
                        // list reference just reaches Count 0 and the loop ends.
                        RemoveStatusEffect(effectsToRemove[i].effectType, i, true);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Restarts from now the timer of the instance matching both prefab and sync id, and resets its
    /// controller's start time; returns false when none matches. The instance needs a controller,
    /// which OnBuffItemDownloaded assigns before storing it.
    /// </summary>
    public bool UpdateStatusEffectDuration(StatusEffect_SyncEvent syncEvent)
    {
        if(_effects.ContainsKey(syncEvent.EffectType))
        {
            foreach (EffectDefines.AppliedStatusEffect effect in _effects[syncEvent.EffectType])
            {
                if (effect.prefabFrom == syncEvent.PrefabFrom && effect.clientSyncId == syncEvent.ClientSyncId)
                {
                    effect.startTime = Clock.time;

                    effect.statusEffectController.ResetStartTime();

                    UpdateEffectFromUI(effect);

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Public variant of NewStatusEffect with the same entry building and rules, except that it has
    /// no RevealActor fallback for prefabs without an item, a same-prefab match overwrites the
    /// stored duration and returns null, and a RevealActor stop with a positive duration restarts
    /// the timer instead of removing.
    /// </summary>
    public EffectDefines.AppliedStatusEffect UpdateStatusEffect(StatusEffect_SyncEvent syncEvent)
    {
        EffectDefines.AppliedStatusEffect effectToApply = new EffectDefines.AppliedStatusEffect();
        effectToApply.clientSyncId = syncEvent.ClientSyncId;
        effectToApply.statusEffectController = null; // Will be assigned on StatusEffectHitDown
        effectToApply.effectType = syncEvent.EffectType;
        effectToApply.effectValue = syncEvent.EffectValue;
        effectToApply.prefabFrom = syncEvent.PrefabFrom;
        effectToApply.isPremium = syncEvent.IsPremium;
        effectToApply.duration = syncEvent.Duration; // assume -1 if not specified
        effectToApply.startTime = syncEvent.TriggerTime;
        effectToApply.tickBased = !(effectToApply.ticks == 0);
        effectToApply.ticks = syncEvent.Ticks;

        if (!string.IsNullOrEmpty(syncEvent.PrefabFrom))
        {
            A2m.Server.ItemDescription item = GameGlobals.ItemHandler.GetItemFromPrefabName(syncEvent.PrefabFrom);

            if(item != null)
            {
                effectToApply.isItemEffect = true;

                int duration = 0;
                int totalTicks = 0;

                if (item.CategoryId == ItemCategory.Pet)
                {
                    PetDefines.PetAbilityParams p = GameFlow.PetAbilitiesXML.GetAbilityData(item.ItemId);
                    duration = (int)p.Duration;
                    totalTicks = p.HitCount;
                }
                else
                {
                    // The effect is associated with a buff item, put data in.
                    A2m.Server.ItemEffect itemEffect = item.ItemEffects.Find(e => e.Type == syncEvent.EffectType);

                    duration = (itemEffect != null) ? itemEffect.Duration : syncEvent.Duration;
                }
                effectToApply.duration = duration;
                // Same back-dating as in NewStatusEffect: a duration of 30 with 20 synced puts
                // startTime 10 before now.
                effectToApply.startTime = Clock.time - (duration - syncEvent.Duration);
                effectToApply.ticks = syncEvent.Ticks;
                effectToApply.totalTicks = totalTicks;
                effectToApply.tickBased = !(effectToApply.ticks == 0);
            }

            // Set up the warning time (we blink when ending).
            if (syncEvent.EffectType == ItemEffectType.Freeze)
            {
                effectToApply.warningTime = (int)(syncEvent.Duration - 2);
            }
        }
        // Logout spot
        if (syncEvent.EffectType == ItemEffectType.Logout && effectToApply.duration == -1)
        {
            _avatarController.WaterSafeZone = syncEvent.Start;

            return null;
        }

        // only add statuseffects once
        // only start one infinite statuseffect
        // remove old statuseffects
        // these are temporary solutions until the backend serves us better data
        // and doesn't send duplicate statuseffects
        if (syncEvent.Start)
        {
            // **** BARRIER (-1) : if the effect to apply is a localized infinite effect and there's already 1 is running, stop here
            if (effectToApply.duration == -1 && _effects.ContainsKey(syncEvent.EffectType))
            {
                foreach (EffectDefines.AppliedStatusEffect effect in _effects[syncEvent.EffectType])
                {
                    if (effect.duration == -1)
                    {
                        return null;
                    }
                }
            }
            if (_effects.ContainsKey(syncEvent.EffectType))
            {
                foreach (EffectDefines.AppliedStatusEffect effect in _effects[syncEvent.EffectType])
                {
                    // **** same prefab = same effect -> update the running one
                    if (effect.prefabFrom == syncEvent.PrefabFrom)
                    {
                        // A different sync id for the same prefab removes the icon but keeps the
                        // entry with its new duration.
                        if(effect.clientSyncId != syncEvent.ClientSyncId)
                        {
                            effectToApply.clientSyncId = effect.clientSyncId;
                            effect.duration = syncEvent.Duration;
                            RemoveEffectFromUI(effect);
                            return null;
                        }
                        else if(effect.clientSyncId == syncEvent.ClientSyncId)
                        {
                            // Same prefab and sync id: only the duration changes, while startTime
                            // and the UI are left as they were.
                            effect.duration = syncEvent.Duration;
                            return null;
                        }

                        effect.startTime = Clock.time - (effectToApply.duration - syncEvent.Duration);

                        UpdateEffectFromUI(effect);

                        if (effectToApply.effectType == ItemEffectType.TransferDamage || effectToApply.effectType == ItemEffectType.RevealActor)
                        {
                            return effectToApply;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    // **** if the syncEvent is a periodically updated statuseffect (ex: Slaves hit indicator), apply it if there's one running
                    else if (effect.clientSyncId == syncEvent.ClientSyncId)
                    {
                        // Tick updates are handled as in NewStatusEffect.
                        effect.ticks = syncEvent.Ticks;

                        if (effect.ticks > 0)
                        {
                            A2m.Server.ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromPrefabName(effect.prefabFrom);

                            PetInformation pi = ((SlaveController)_avatarController).PetInformation;

                            if (pi != null && itemDescription != null && itemDescription.ItemId == pi.ItemId)
                            {
                                if (pi.AbilityState != null)
                                {
                                    pi.AbilityState.UpdateEffect(effect);
                                }
                            }
                            UpdateEffectFromUI(effect);
                        }
                        else
                        {
                            RemoveEffectFromUI(effect);
                        }
                        return null;
                    }
                }
            }
            return effectToApply;
        }
        else
        {
            if (_effects.ContainsKey(syncEvent.EffectType))
            {
                List<EffectDefines.AppliedStatusEffect> effectsToRemove = _effects[syncEvent.EffectType];

                int i = 0;
                while (i < effectsToRemove.Count)
                {
                    if (effectsToRemove[i].clientSyncId == 0 || syncEvent.ClientSyncId == 0 || effectsToRemove[i].clientSyncId == syncEvent.ClientSyncId)
                    {
                        // A RevealActor stop that still carries a positive duration extends the
                        // effect instead of ending it: UpdateStatusEffectDuration restarts the
                        // instance matching prefab and sync id, and i advances because nothing was
                        // removed.
                        if(syncEvent.EffectType == ItemEffectType.RevealActor && syncEvent.Duration > 0)
                        {
                            UpdateStatusEffectDuration(syncEvent);
                            i++;
                        }
                        else
                        {
                            RemoveStatusEffect(effectsToRemove[i].effectType, i, true);
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Final step of an add. It gathers override parameters from the item bundle, if one is named,
    /// spawns the status effect's hit on the avatar, and stores the entry only when ValidUIEffect
    /// accepts it.
    /// </summary>
    public void OnBuffItemDownloaded(string prefabName, object data)
    {
        EffectDefines.AppliedStatusEffect effectToApply = (EffectDefines.AppliedStatusEffect)data;
        EffectParametersDefines.EffectParameters newParameters = null;

        // Component priority is BuffItemsInfos, then EffectGadgetController, then PetAbility; a
        // pet ability leaves newParameters with empty FX and sound names.
        if (!string.IsNullOrEmpty(prefabName))
        {
            // A buff item is bound to the effect, look for additionnal info in the buff item
            GameObject itemEffect = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);

            if (itemEffect != null)
            {
                BuffItemsInfos itemInfos = itemEffect.GetComponent<BuffItemsInfos>();
                EffectGadgetController effectGad = itemEffect.GetComponent<EffectGadgetController>();
                PetAbility petAbility = itemEffect.GetComponent<PetAbility>();

                // Empty strings are the defaults, so any FX or sound the item info does not set
                // becomes empty rather than keeping the status effect's own.
                newParameters = new EffectParametersDefines.EffectParameters();
                newParameters.ActivationFX = string.Empty;
                newParameters.ActiveFX = string.Empty;
                newParameters.ActivateSFX = string.Empty;
                newParameters.ActiveSFX = string.Empty;
                newParameters.WarningSFX = string.Empty;

                if (itemInfos != null)
                {
                    newParameters.ActivationFX = itemInfos.ActivationFX;
                    newParameters.ActiveFX = itemInfos.ActiveFX;
                    newParameters.ActivateSFX = itemInfos.ActivateSFX;

                    if (newParameters.EffectImage == null)
                    {
                        newParameters.EffectImage = itemInfos.BuffImage;
                    }
                }
                else if (effectGad != null)
                {
                    // Replaces the blank parameters with the gadget's first definition, so the
                    // gadget must define at least one.
                    newParameters = effectGad.EffectDefinitions[0];
                }
                else if (petAbility != null)
                {
                    PetInformation pi = (_avatarController is SlaveController) ? ((SlaveController)_avatarController).PetInformation : null;
                    if (pi != null)
                    {
                        // Turns the pet's on-target particle on; RemoveStatusEffect turns it off
                        // when an entry from a pet item is removed.
                        pi.HandleParticleCallback(VFXInfo.VFXType.AbilityOnTarget.ToString(), true);
                        
                        if(pi.AbilityState != null)
                        {
                            pi.AbilityState.UpdateEffect(effectToApply);
                        }
                    }
                }
            }
        }

        // The status effect prefab is looked up again by the type's registered name, which expects
        // ApplyStatusEffect's download to have loaded it.
        GameObject go = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(GameFlow.StatusEffects.EffectList[effectToApply.effectType]);

        StatusEffectController statusEffect = go.GetComponent<StatusEffectController>();

        // The CommonSELV1 (negative status effect for poison, burn, slow, etc... don't use the buff item signature)
        if (GameFlow.StatusEffects.EffectList[effectToApply.effectType] == "CommonSELV1")
        {
            // This shared prefab name has all FX, sounds and icon cleared before any item override
            // is applied.
            statusEffect.ActivationFX = string.Empty;
            statusEffect.ActiveFX = string.Empty;
            statusEffect.ActivateSFX = string.Empty;
            statusEffect.ActiveSFX = string.Empty;
            statusEffect.WarningSFX = string.Empty;
            statusEffect.UIEffectTexture = null;
        }


        if (statusEffect != null)
        {
            // if a buff item is bound to the effect, use its data to override the default ones of the statuseffect
            if (newParameters != null)
            {
                // These fields are set on the controller of the loaded asset before
                // StatusEffectHit is called, so the hit uses the item's FX and sounds.
                statusEffect.ActivationFX = newParameters.ActivationFX;
                statusEffect.ActiveFX = newParameters.ActiveFX;
                statusEffect.ActivateSFX = newParameters.ActivateSFX;
                statusEffect.ActiveSFX = newParameters.ActiveSFX;
                statusEffect.WarningSFX = newParameters.WarningSFX;

                // The icon comes from the icon bank by item prefab name; a missing icon, or one
                // whose name contains PLACEHOLDER, falls back to the item's own effect image.
                statusEffect.UIEffectTexture = GameFlow.IconBankManager.GetItemIcon(prefabName);

                if (statusEffect.UIEffectTexture == null || statusEffect.UIEffectTexture.name.Contains("PLACEHOLDER"))
                {
                    statusEffect.UIEffectTexture = newParameters.EffectImage;
                }
            }

            // The controller kept on the entry is the one on the returned hit object, not the
            // asset's; removal later calls OnDestroy on it.
            GameObject effectHit = statusEffect.StatusEffectHit(_avatarController.gameObject, effectToApply.prefabFrom, effectToApply.effectType, effectToApply.effectValue, effectToApply.duration, effectToApply.warningTime);
            effectToApply.statusEffectController = effectHit.GetComponent<StatusEffectController>();

            // Entries that have no positive duration, are not infinite and have no tick total are
            // spawned but never stored, so they get no icon and add no stat value.
            if (ValidUIEffect(effectToApply))
            {
                // Comparing the running entry before and after the add decides the icon: a
                // stronger newcomer replaces the shown one, a weaker one leaves it. Before the
                // first entry of a type this is null, and RemoveEffectFromUI ignores null.
                EffectDefines.AppliedStatusEffect beforeStackEffect = GetRunningEffect(effectToApply.effectType);

                if (!_effects.ContainsKey(effectToApply.effectType))
                {
                    _effects.Add(effectToApply.effectType, new List<EffectDefines.AppliedStatusEffect>());
                }
                _effects[effectToApply.effectType].Add(effectToApply);

                EffectDefines.AppliedStatusEffect afterStackEffect = GetRunningEffect(effectToApply.effectType);

                if (afterStackEffect != null && beforeStackEffect != afterStackEffect)
                {
                    RemoveEffectFromUI(beforeStackEffect);
                    SetEffectToUI(afterStackEffect);
                }
            }
        }
    }

    /// <summary>
    /// Duration 0 with no ticks fails, duration -1 passes, and a tick-based entry needs a positive
    /// tick total.
    /// </summary>
    private static bool ValidUIEffect(EffectDefines.AppliedStatusEffect effectToApply)
    {
        return (effectToApply.duration > 0 || effectToApply.duration == -1 || (effectToApply.tickBased && effectToApply.totalTicks > 0));
    }

    /// <summary>
    /// Pushes the given entry's ticks, start and duration to the owner's party UI zone, which is
    /// found by character name; does nothing without a zone.
    /// </summary>
    private void UpdateEffectFromUI(EffectDefines.AppliedStatusEffect effect)
    {
        // update UI for slaves
        if (_avatarController != null && effect != null)
        {
            UIStatusEffectZone uiZone = GameFlow.PartyManager.GetUIStatusEffectZone(_avatarController.CharacterName);

            if (uiZone != null)
            {
                uiZone.UpdateTicks(effect.effectType, effect.ticks, effect.startTime, effect.duration);
            }
        }
    }

    /// <summary>
    /// Stops by effect type, so the zone's icon for the whole type is cleared whichever instance is
    /// passed.
    /// </summary>
    private void RemoveEffectFromUI(EffectDefines.AppliedStatusEffect effect)
    {
        // remove icon from UI for slaves
        if (_avatarController != null && effect != null)
        {
            UIStatusEffectZone uiZone = GameFlow.PartyManager.GetUIStatusEffectZone(_avatarController.CharacterName);

            if (uiZone != null)
            {
                uiZone.StopStatusEffect(effect.effectType);
            }
        }
    }

    /// <summary>
    /// Ignores null entries and entries whose controller has no UI texture. Tick-based entries show
    /// their tick total and count; others show duration and start time.
    /// </summary>
    private void SetEffectToUI(EffectDefines.AppliedStatusEffect effect)
    {
        if (effect != null && effect.statusEffectController.UIEffectTexture != null)
        {
            // set icon to UI for slaves
            if (_avatarController != null)
            {
                UIStatusEffectZone uiZone = GameFlow.PartyManager.GetUIStatusEffectZone(_avatarController.CharacterName);

                if (uiZone != null)
                {
                    if (effect.tickBased)
                    {
                        uiZone.StartStatusEffect(effect.effectType, effect.totalTicks, effect.ticks, effect.statusEffectController.PositiveEffect, effect.statusEffectController.UIEffectTexture);
                    }
                    else
                    {
                        uiZone.StartStatusEffect(effect.effectType, effect.duration, effect.startTime, effect.statusEffectController.PositiveEffect, effect.statusEffectController.UIEffectTexture);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds a zone from stored state, starting one icon per type from its running entry; unlike
    /// SetEffectToUI it does not skip entries without a texture.
    /// </summary>
    public void ReapplyEffectsToUI(UIStatusEffectZone uiZone)
    {
        if (uiZone == null)
        {
            return;
        }

        foreach (KeyValuePair<A2m.Server.ItemEffectType, List<EffectDefines.AppliedStatusEffect>> pair in _effects)
        {
            EffectDefines.AppliedStatusEffect runningEffect = GetRunningEffect(pair.Key);

            if (runningEffect != null)
            {
                if (runningEffect.tickBased)
                {
                    uiZone.StartStatusEffect(runningEffect.effectType, runningEffect.totalTicks, runningEffect.ticks, runningEffect.statusEffectController.PositiveEffect, runningEffect.statusEffectController.UIEffectTexture);
                }
                else
                {
                    uiZone.StartStatusEffect(runningEffect.effectType, runningEffect.duration, runningEffect.startTime, runningEffect.statusEffectController.PositiveEffect, runningEffect.statusEffectController.UIEffectTexture);
                }
            }
        }
    }

    public void RemoveAllStatusEffects(bool removePremiumEffects)
    {
        // Keys are copied first because removal deletes emptied keys, and changing a Dictionary
        // while enumerating it throws.
        A2m.Server.ItemEffectType[] effectTypes = new ItemEffectType[_effects.Keys.Count];
        _effects.Keys.CopyTo(effectTypes, 0);

        foreach (A2m.Server.ItemEffectType effectType in effectTypes)
        {
            RemoveStatusEffect(effectType, removePremiumEffects);
        }
    }

    /// <summary>
    /// Removes every instance of the type, except premium ones when removePremiumEffects is false.
    /// </summary>
    public void RemoveStatusEffect(A2m.Server.ItemEffectType effectType, bool removePremiumEffects)
    {
        if (_effects.ContainsKey(effectType))
        {
            int i = 0;
            // The key check is repeated because the last removal drops the key; i only moves past
            // premium entries that were kept.
            while (_effects.ContainsKey(effectType) && i < _effects[effectType].Count)
            {
                if (!RemoveStatusEffect(effectType, i, removePremiumEffects))
                {
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Removes one instance and keeps the UI, pet particles and hotbar in step. Returns false when
    /// the type or index is absent or the entry is a protected premium one, and callers use that to
    /// decide whether to advance their index.
    /// </summary>
    private bool RemoveStatusEffect(A2m.Server.ItemEffectType effectType, int index, bool removePremiumEffects)
    {
        if (_effects.ContainsKey(effectType))
        {
            List<EffectDefines.AppliedStatusEffect> effects = _effects[effectType];

            if (index < effects.Count)
            {
                if (!removePremiumEffects && effects[index].isPremium)
                {
                    return false;
                }

                // Captured before the removal to tell whether the shown icon belongs to the
                // removed entry.
                EffectDefines.AppliedStatusEffect runningEffect = GetRunningEffect(effectType);

                A2m.Server.ItemDescription item = GameGlobals.ItemHandler.GetItemFromPrefabName(effects[index].prefabFrom);
                 
                if (item != null && item.CategoryId == ItemCategory.Pet)
                {
                    PetInformation pi = (_avatarController is SlaveController) ? ((SlaveController)_avatarController).PetInformation : null;

                    if (pi != null && pi.ItemId == item.ItemId)
                    {
                        pi.HandleParticleCallback(VFXInfo.VFXType.AbilityOnTarget.ToString(), false);
                    }
                }

                // remove icon from UI
                if (runningEffect == effects[index] && ValidUIEffect(effects[index]))
                {
                    // Only the displayed entry's icon is cleared; removing a weaker stacked
                    // instance leaves the icon alone.
                    RemoveEffectFromUI(runningEffect);
                }

                if (effects[index].statusEffectController != null)
                {
                    effects[index].statusEffectController.OnDestroy();
                }

                // do not exchange the effect else multiple effects will be removed at once
                effects.RemoveAt(index);

                if (effects.Count == 0)
                {
                    _effects.Remove(effectType);
                }

                // After the removal the next strongest instance, if any, takes over the icon; with
                // none left GetRunningEffect returns null and SetEffectToUI ignores it.
                EffectDefines.AppliedStatusEffect newRunningEffect = GetRunningEffect(effectType);

                if (newRunningEffect != runningEffect)
                {
                    SetEffectToUI(newRunningEffect);
                }

                // Hotbars may need to be refreshed.
                if (GetCharacterData() != null)
                {
                    GameGlobals.HotbarHandler.OnHotbarUpdate(GetCharacterData().Hotbar);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds the running buff value to the base stat. For an item, the buff type comes from its
    /// elemental and effect category through the status effect table; otherwise the requested type
    /// is used. A base of 12 with a running buff of 4 gives 16.
    /// </summary>
    public override int ComputeTotalEffectValue(A2m.Server.ItemEffectType effect, A2m.Server.ItemDescription item, List<A2m.Server.ItemDescription> equipedItems)
    {
        int totalItemValue = base.ComputeTotalEffectValue(effect, item, equipedItems);

        // if we are talking about an item, we need to determine if it's elemental damage bonus
        // and we need to determine it's item effect category impacted by buffs / debuffs eventually.
        if (item != null)
        {
            //Switch The Item Effect
            A2m.Server.ItemEffectType ItemEffectBoost = GameFlow.StatusEffects.GetEffect(item.Elemental, item.ItemEffectCategory);
            totalItemValue += GetEffectValue(ItemEffectBoost);
        }
        else
        {
            totalItemValue += GetEffectValue(effect);
        }

        return totalItemValue;
    }

    // The elemental defences, which the paper doll keeps out of its defence base.
    private static readonly ItemEffectType[] ElementalDefences =
        { ItemEffectType.EarthDefence, ItemEffectType.FireDefence, ItemEffectType.AirDefence, ItemEffectType.IceDefence, ItemEffectType.ResistLightning };

    public int ComputeElementalDefenceGain(UIWardRobe[] uiWardRobes)
    {
        // Sums the equipment boost of each of the five elemental defences over the items the
        // wardrobes hold.
        List<ItemDescription> items = GetEquipementFromWardRobe(uiWardRobes);
        int gain = 0;
        foreach (ItemEffectType effect in ElementalDefences)
            gain += ComputeEquimentBoost(effect, items);
        return gain;
    }

    public int ComputeElementalDefenceBuffBoost()
    {
        // Sums the running buff values of the five elemental defences; types with no stored effect
        // add 0.
        int boost = 0;
        foreach (ItemEffectType effect in ElementalDefences)
            boost += GetEffectValue(effect);
        return boost;
    }

    /// <summary>
    /// Base equipment bonus plus the running buff of the same type.
    /// </summary>
    public override int GetInstantEquipmentBonus(UIWardRobe[] uiWardRobes, A2m.Server.ItemEffectType effect)
    {
        int result = base.GetInstantEquipmentBonus(uiWardRobes, effect);

        result += GetEffectValue(effect);

        return result;
    }
    /// <summary>
    /// To be called once per frame curring the update pass of the character
    /// this will update the running status effects, and will remove any
    /// that are done.
    /// </summary>
    public void UpdateStatusEffects()
    {
        // Keys are copied because removals can delete keys during the walk.
        A2m.Server.ItemEffectType[] effectTypes = new ItemEffectType[_effects.Keys.Count];
        _effects.Keys.CopyTo(effectTypes, 0);

        foreach (A2m.Server.ItemEffectType effectType in effectTypes)
        {
            int i = 0;
            while (i < _effects[effectType].Count)
            {
                EffectDefines.AppliedStatusEffect effectApplied = _effects[effectType][i];

                if (!effectApplied.Update())
                {
                    // Finished entries are removed even if premium, and i stays put because the
                    // list shifted.
                    RemoveStatusEffect(effectApplied.effectType, i, true);

                    // Without this, reading _effects[effectType] after the last entry's removal
                    // would throw KeyNotFoundException.
                    if (!_effects.ContainsKey(effectType))
                    {
                        break;
                    }
                }
                else
                {
                    i++;
                }
            }
        }
    }
}

/*
 * Builds an NPC's look from separate body-part and equipment prefabs, then merges them into one
 * skinned mesh. Start marks every slot busy and asks for the "BodyPart" bundle. When it arrives,
 * Init requests default parts and starts one coroutine per equipment field. Each part's download
 * callback instantiates the part and adds it to _bodyParts. Update waits until every requested
 * part exists and no slot is busy, then runs CombineNewMesh once. That merge applies the colors,
 * destroys the temporary parts and disables the component.
 */
using System.Collections;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/*----------------------------------------------------------------*/
/*!
\class NPCCustomization
*/
/*----------------------------------------------------------------*/
public class NPCCustomization : DataComponentAccessor
{
    /// <summary>
    /// Picks the male or female hair, head shape and default colors in Init and CombineNewMesh.
    /// </summary>
    public bool IsMale = true;

    /// <summary>
    /// A non-empty value stops Init from requesting the default head shape and hair.
    /// </summary>
    [MQ]
    public string GlobalHeadAddOn = string.Empty;
    /// <summary>
    /// Legs and Torso only get a default part from _bodyPartsDic when they are empty.
    /// </summary>
    [MQ]
    public string Legs = string.Empty;
    [MQ]
    public string Torso = string.Empty;
    [MQ]
    public string UpperFaceAddOn = string.Empty;
    [MQ]
    public string LowerFaceAddOn = string.Empty;
    [MQ]
    public string EarsAddOn = string.Empty;
    [MQ]
    public string WristAddOn = string.Empty;
    [MQ]
    public string BackpackAddOn = string.Empty;
    [MQ]
    public string TailAddOn = string.Empty;
    /// <summary>
    /// A non-empty Scalp stops the default hair from being requested, just as GlobalHeadAddOn does.
    /// </summary>
    [MQ]
    public string Scalp = string.Empty;
    /// <summary>
    /// Color.black in these three colors means "not set": CombineNewMesh replaces it with the male
    /// or female default before merging.
    /// </summary>
    [MQ]
    public Color FurColor = Color.black;
    [MQ]
    public Color SkinColor = Color.black;
    [MQ]
    public Color HairColor = Color.black;

    /// <summary>
    /// Indexed by slot id: a particle prefab from the equipment in slot n is attached to
    /// EquipmentJoints[n].
    /// </summary>
    public List<Transform> EquipmentJoints = new List<Transform>();
    /// <summary>
    /// Temporary instances that wait to be merged; CombineNewMesh destroys them once the merge is
    /// done.
    /// </summary>
    private List<GameObject> _bodyParts = new List<GameObject>();

    /// <summary>
    /// Raised by one for each equipment callback, whether or not a prefab was found.
    /// </summary>
    private int _nbSetEquipments = 0;

    private Vector3 _bodyPartPos = new Vector3(0, 1000, 0);

    private bool _init = false;
    /// <summary>
    /// Component of the "BodyPart" asset that supplies the default legs, torso, hair and head-shape
    /// names.
    /// </summary>
    private BodyPart _bodyPartsDic;

    /// <summary>
    /// One flag per slot id; Update never starts a merge while any flag is true.
    /// </summary>
    private bool[] _isBusy = new bool[10];

    public delegate void PostCombineNewMeshDelegate();

    /// <summary>
    /// Number of instances Update must see in _bodyParts before merging. Default parts count when
    /// they are requested; equipment counts once it has been instantiated.
    /// </summary>
    private int _bodyPartNeeded = 0;
    /// <summary>
    /// Particle prefab names that this component's equipment added to the local
    /// ParticlesController.
    /// </summary>
    private List<string> _equipmentFX = new List<string>();

    void Start()
    {
        //We need to know how much body part is needed before instantiating commands
        for (int i = 0; i < _isBusy.Length; i++)
        {
            // All slots start busy so that Update can't merge before the AddItemEquip coroutines
            // have each cleared their slot.
            _isBusy[i] = true;
        }

        //Get Body part to determine which one need to be instantiate
        //If Body part is already download
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnBodyPartDownloaded, null, "BodyPart", false);
    }

    /*----------------------------------------------------------------*/
    /*!
        \functionCloth
    */
    /*----------------------------------------------------------------*/
    private void OnBodyPartDownloaded(string prefabName, object data)
    {
        // Only the "BodyPart" bundle leads on to Init; any other name passed to this callback does
        // nothing.
        if (prefabName == "BodyPart")
        {
            GameObject bodyPart = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset("BodyPart");
            _bodyPartsDic = bodyPart.GetComponent<BodyPart>();
            Init();
        }
    }

    /*----------------------------------------------------------------*/
    /*!
        \functionCloth
    */
    /*----------------------------------------------------------------*/
    private void DownloadBodyPart(string prefabName)
    {
        // An empty name means there is no default part to load, so it is neither counted nor
        // downloaded.
        if (prefabName != string.Empty)
        {
            // Counted at request time because OnPrefabDownloadComplete adds the instance without
            // changing the count.
            _bodyPartNeeded++;
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPrefabDownloadComplete, null, prefabName, false);
        }
    }

    /*----------------------------------------------------------------*/
    /*!
        \functionCloth
    */
    /*----------------------------------------------------------------*/
    private void OnItemEquipDownloaded(string prefabName, object data)
    {
        // The slot id reaches this callback boxed in the download's user data, as passed by
        // AddItemEquip.
        int slot = (int)data;
        PrefabInfo prefab = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);

        if (prefab != null)
        {
            // The bundle is looked up by the library's prefab name, not the name this callback
            // received.
            AssetBundleDownload bundle = GameFlow.SceneData.AssetBundleObjects[prefab.Name];
            GameObject mainAsset = (GameObject)bundle.GetMainAsset();
            if (mainAsset != null)
            {
                //Instantiate Particle Prefab for ClothFX that can't be combined
                if (mainAsset.GetComponent<ParticlesController>() != null && slot < EquipmentJoints.Count)
                {
                    // A particle prefab isn't merged into the mesh, so its names are copied to
                    // this object's own ParticlesController instead.
                    ParticlesController particleController = mainAsset.GetComponent<ParticlesController>();
                    ParticlesController localParticleController = GetComponent<ParticlesController>();
                    if (particleController.PrefabParticles.Count > 0)
                    {
                        foreach (string particlePrefab in particleController.PrefabParticles)
                        {
                            // Names already present are skipped, so two items with the same effect
                            // attach it only once, to the first slot's joint.
                            if (!localParticleController.PrefabParticles.Contains(particlePrefab))
                            {
                                _equipmentFX.Add(particlePrefab);
                                localParticleController.PrefabParticles.Add(particlePrefab);
                                localParticleController.ParticlesJoints.Add(EquipmentJoints[slot]);
                            }
                        }

                        // The download lists every prefab of the source controller, including any
                        // that were skipped above.
                        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(localParticleController.OnPrefabDownloadComplete, null, particleController.PrefabParticles, false);
                    }
                }
                // The equipment model is added even when it also carried particles.
                _bodyParts.Add((GameObject)Object.Instantiate(mainAsset, _bodyPartPos, Quaternion.identity));
                // Counted only after it is added, so needed and present counts rise together.
                _bodyPartNeeded++;
            }
        }

        // Runs even when no prefab or asset was found, so a failed lookup still frees its slot and
        // can't hold up the merge.
        _nbSetEquipments++;
        _isBusy[slot] = false;

    }

    /*----------------------------------------------------------------*/
    /*!
        \functionCloth
    */
    /*----------------------------------------------------------------*/
    private void Init()
    {

        //Instantiate default Legs and Torso
        if (Legs == string.Empty)
        {
            // Default legs are used only when no Legs equipment is named.
            DownloadBodyPart(_bodyPartsDic.LegsDefault);
        }

        if (Torso == string.Empty)
        {
            DownloadBodyPart(_bodyPartsDic.TorsoDefault);
        }

        //Instantiate Face Shape (only one for now until we have paper doll designer)
        int headShapeId = 0;
        // Index 0 is the only hair and head shape ever chosen.
        int hairShapeId = 0;
        if (IsMale)
        {
            // Hair is only requested when the array has an entry and neither a helmet nor a scalp
            // will cover the head. For example, a male with both fields empty gets hair plus a
            // head shape, so two parts are counted.
            if (_bodyPartsDic.HairMale.Length > hairShapeId && GlobalHeadAddOn == string.Empty && Scalp == string.Empty)
            {
                DownloadBodyPart(_bodyPartsDic.HairMale[hairShapeId]);
            }

            if (GlobalHeadAddOn == string.Empty)
            {
                // A helmet replaces the head shape completely.
                DownloadBodyPart(_bodyPartsDic.HeadShapeMale[headShapeId]);
            }
           
        }
        else
        {
            if (_bodyPartsDic.HairFemale.Length > hairShapeId && GlobalHeadAddOn == string.Empty && Scalp == string.Empty)
            {
                DownloadBodyPart(_bodyPartsDic.HairFemale[hairShapeId]);
            }
            if (GlobalHeadAddOn == string.Empty)
            {
                DownloadBodyPart(_bodyPartsDic.HeadShapeFemale[headShapeId]);
            }
           
        }

        //Instantiate AddOn otherwise
        StartCoroutine(AddItemEquip(GlobalHeadAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Standard_Helmet]));
        // Each slot's coroutine waits as many frames as its slot id, so the ten lookups are spread
        // over frames.
        StartCoroutine(AddItemEquip(Legs, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Standard_LowerBody]));
        StartCoroutine(AddItemEquip(Torso, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Standard_UpperBody]));
        StartCoroutine(AddItemEquip(UpperFaceAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_UpperFace]));
        StartCoroutine(AddItemEquip(LowerFaceAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_LowerFace]));
        StartCoroutine(AddItemEquip(EarsAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_Ears]));
        StartCoroutine(AddItemEquip(WristAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_Wrist]));
        StartCoroutine(AddItemEquip(BackpackAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_Backpack]));
        StartCoroutine(AddItemEquip(TailAddOn, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_Tail]));
        StartCoroutine(AddItemEquip(Scalp, GameGlobals.SubCategoryToSlotId[ItemSubCategory.Custom_Scalp]));
        // Set only after every request above has been made; until then Update can't merge, even if
        // the counts happen to match.
        _init = true;

    }

    /*----------------------------------------------------------------*/
    /*!
        \functionCloth
    */
    /*----------------------------------------------------------------*/
    private void OnPrefabDownloadComplete(string prefabName, object data)
    {
        // The prefab name is also the key into SceneData.AssetBundleObjects.
        AssetBundleDownload bundle = GameFlow.SceneData.AssetBundleObjects[prefabName];
        GameObject mainAsset = (GameObject)bundle.GetMainAsset();
        if (mainAsset != null)
        {
            _bodyParts.Add((GameObject)Object.Instantiate(mainAsset, _bodyPartPos, Quaternion.identity));
        }
    }


    /*----------------------------------------------------------------*/
    /*!
        \function Update
    */
    /*----------------------------------------------------------------*/
    void Update()
    {
        // True while any slot is still waiting for its equipment lookup or download.
        bool isBusy = false;
        for (int i = 0; i < _isBusy.Length; i++)
        {
            if (_isBusy[i])
            {
                isBusy = true;
                break;
            }
        }

        // Example: legs, torso, hair and head requested (needed 4), plus one equipment that
        // downloads (needed 5). The merge starts once five instances are present and all slots are
        // free. The check on Count being above zero stops a merge when nothing was requested.
        if (_bodyParts.Count == _bodyPartNeeded && _bodyParts.Count > 0 && _init && !isBusy)
        {
            // Reset at once, and CombineNewMesh marks every slot busy, so later frames can't start
            // a second merge while this one yields.
            _bodyPartNeeded = 0;
            StartCoroutine(CombineNewMesh(null));
        }
    }

    /*----------------------------------------------------------------*/
    /*!
        \function ForceColorRefresh
    */
    /*----------------------------------------------------------------*/
    public void ForceColorRefresh()
    {
        // Re-enables Update, which CombineNewMesh turned off, and runs the whole load sequence
        // again from Start.
        enabled = true;
        Start();
    }

    /*----------------------------------------------------------------*/
    /*!
        \function SetMaleDefaultFurColor
    */
    /*----------------------------------------------------------------*/
    public void SetMaleDefaultFurColor()
    {
        // Default colors are written back into the public fields, so later merges use them as if
        // they had been set.
        FurColor = new Color(0.55f, 0.32f, 0.16f, 1f);
    }

    /*----------------------------------------------------------------*/
    /*!
        \function SetMaleDefaultSkinColor
    */
    /*----------------------------------------------------------------*/
    public void SetMaleDefaultSkinColor()
    {
        SkinColor = new Color(0.94f, 0.86f, 0.74f, 1f);
    }

    /*----------------------------------------------------------------*/
    public void SetMaleDefaultHairColor()
    {
        HairColor = new Color(0.55f, 0.32f, 0.16f, 1f);
    }

    /*----------------------------------------------------------------*/

    public void SetFemaleDefaultFurColor()
    {
        FurColor = new Color(0.78f, 0.22f, 0.52f, 1f);
    }

    /*----------------------------------------------------------------*/

    public void SetFemaleDefaultSkinColor()
    {
        SkinColor = new Color(0.94f, 0.86f, 0.74f, 1f);
    }

    /*----------------------------------------------------------------*/

    public void SetFemaleDefaultHairColor()
    {
        HairColor = new Color(0.78f, 0.22f, 0.52f, 1f);
    }

    /*----------------------------------------------------------------*/
    /*!
        \function AddItemEquip
    */
    /*----------------------------------------------------------------*/
    IEnumerator AddItemEquip(string prefabName, int slot)
    {
        // Slot n waits n frames before its lookup.
        for (int i = 0; i < slot; i++)
            yield return 0;

        // Names missing from AssetObjects, including the empty default, aren't downloaded; their
        // slot is freed at once.
        AssetInfo ainfo = null;
        //Don't instantiate default Equipments
        if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(prefabName, out ainfo))
        {
            // The slot is passed as user data and comes back to OnItemEquipDownloaded.
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnItemEquipDownloaded, slot, prefabName, false);
        }
        else
        {
            _isBusy[slot] = false;
        }
    }

    /*----------------------------------------------------------------*/
    /*!
        \function CombineNewMesh
    */
    /*----------------------------------------------------------------*/
    IEnumerator CombineNewMesh(PostCombineNewMeshDelegate callback)
    {
        // Marks every slot busy for the whole merge, so Update's busy check stays true until the
        // component disables itself.
        for (int i = 0; i < _isBusy.Length; i++)
        {
            _isBusy[i] = true;
        }
        SkinnedMeshCombiner smc = GetComponent<SkinnedMeshCombiner>();
        // The combiner is reset before parts are added to it.
        smc.Init();

        SkinnedMeshCombiner.ColorParams colors = new SkinnedMeshCombiner.ColorParams();

        // Black is the unset marker from the field defaults.
        if (FurColor == Color.black)
        {
            if (IsMale)
                SetMaleDefaultFurColor();
            else
                SetFemaleDefaultFurColor();
        }

        if (SkinColor == Color.black)
        {
            if (IsMale)
                SetMaleDefaultSkinColor();
            else
                SetFemaleDefaultSkinColor();
        }

        if (HairColor == Color.black)
        {
            if (IsMale)
                SetMaleDefaultHairColor();
            else
                SetFemaleDefaultHairColor();
        }

        colors.fur = FurColor;
        colors.skin = SkinColor;
        colors.hair = HairColor;

        for (int i = 0; i < _bodyParts.Count; i++)
        {
            smc.AddItemToList(_bodyParts[i]);
        }

        // Merges into the SkinnedMeshRenderer under the child "Monkey_REF:Monkey1". The yield
        // holds the cleanup below until the combiner's coroutine finishes.
        yield return StartCoroutine(smc.CombineMeshes(colors, transform.FindChild("Monkey_REF:Monkey1").GetComponentInChildren<SkinnedMeshRenderer>()));
        while (_bodyParts.Count > 0)
        {
            // Each part is destroyed and removed from the front until the list is empty.
            Object.Destroy(_bodyParts[0]);
            _bodyParts.RemoveAt(0);
        }
        if (callback != null)
            callback();

        // Stops Update; only ForceColorRefresh turns it back on.
        enabled = false;
    }
}
/*----------------------------------------------------------------*/

/*
 * Makes a paper-doll copy of the avatar visual and keeps GameFlow pointing at it. Start
 * instantiates VisualPrefab and an optional background, moves both and all their children to layer
 * 19, places the clone high above the scene at this object's x and z, and loops AnimToPlay on it.
 * Update looks once for the camera and GUILayer under the parent and disables both, after which
 * DisplayCam switches them. Awake and OnEnable register this cloner and the PaperDollCam camera
 * with GameFlow, and OnEnable also registers the clone once it exists; OnDisable and
 * OnApplicationQuit clear all three.
 */
using UnityEngine;


public class PaperDollCloner : MonoBehaviour
{
    public string CloneName = "PaperDollMonkey";
    public GameObject VisualPrefab;
    public GameObject Background;
    public Texture2D BackgroundTexture;
    public AnimationClip AnimToPlay;

    private Camera _cam;
    private GUILayer _guiLayer;
    private GameObject _paperDollBackground;
    private GameObject _paperDollMonkey;

    public GameObject PaperDollBackground
    {
        get { return _paperDollBackground; }
    }

    private void Start()
    {
        GameObject paperDollMonkey = (GameObject)Instantiate(VisualPrefab, Vector3.zero, Quaternion.identity);

        Transform[] equipments = paperDollMonkey.GetComponentsInChildren<Transform>();

        foreach (Transform equipment in equipments)
        {
            equipment.gameObject.layer = 19;
        }

        if (Background != null)
        {
            _paperDollBackground = (GameObject)Instantiate(Background, Vector3.zero, Quaternion.identity);

            Transform[] bkgs = _paperDollBackground.GetComponentsInChildren<Transform>();

            foreach (Transform bkg in bkgs)
            {
                bkg.gameObject.layer = 19;
            }

            // The background goes to world x 2.3, 0.4 above this object and 1 unit lower on z,
            // scaled by 1.5.
            _paperDollBackground.transform.position = new Vector3(2.3f, transform.position.y + .4f, transform.position.z - 1); ;
            _paperDollBackground.transform.Rotate(0f, 0f, 0f);
            _paperDollBackground.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            MeshRenderer mr = _paperDollBackground.GetComponentInChildren<MeshRenderer>();
            // Only the first material receives BackgroundTexture.
            mr.materials[0].mainTexture = BackgroundTexture;
        }

        paperDollMonkey.AddComponent<ParticlesController>();
        // The clone keeps this object's x and z but is raised to y 9999.24 and turned 270 degrees
        // about y.
        paperDollMonkey.transform.position = new Vector3(transform.position.x, 9999.24f, transform.position.z);
        paperDollMonkey.transform.Rotate(0f, 270f, 0f);
        paperDollMonkey.name = CloneName;

        _paperDollMonkey = paperDollMonkey;
        GameFlow.PaperDollMonkey = paperDollMonkey;

        if (AnimToPlay != null)
        {
            paperDollMonkey.animation.AddClip(AnimToPlay, "AnimToPlay");
            paperDollMonkey.animation["AnimToPlay"].wrapMode = WrapMode.Loop;
            paperDollMonkey.animation.Play("AnimToPlay");
            // AlwaysAnimate keeps the loop playing even when the clone's renderers are not
            // visible.
            paperDollMonkey.animation.cullingType = AnimationCullingType.AlwaysAnimate;
        }
    }

    private void Update()
    {
        // Retried each frame until the parent yields a camera, then skipped.
        if (_cam == null && transform.parent != null)
        {
            _cam = transform.parent.GetComponentInChildren<Camera>();

            if (_cam != null)
            {
                _guiLayer = transform.parent.GetComponentInChildren<GUILayer>();
                _cam.enabled = false;
                _guiLayer.enabled = false;
            }
        }
    }

    public void DisplayCam(bool display)
    {
        // Needs Update to have found the camera first; the camera and the GUILayer both follow
        // display.
        _cam.enabled = display;
        _guiLayer.enabled = display;
    }

    private void Awake()
    {
        // Use the registrator pattern to make the paperdollCloner findable
        if (transform.parent != null && transform.parent.FindChild("PaperDollCam") != null)
        {
            GameFlow.PaperDollCam = transform.parent.FindChild("PaperDollCam").GetComponent<Camera>();
        }
        GameFlow.PaperdollCloner = this;
    }

    private void OnEnable()
    {
        if (_paperDollMonkey != null)
        {
            GameFlow.PaperDollMonkey = _paperDollMonkey;
        }
        if (transform.parent != null && transform.parent.FindChild("PaperDollCam") != null)
        {
            GameFlow.PaperDollCam = transform.parent.FindChild("PaperDollCam").GetComponent<Camera>();
        }
        GameFlow.PaperdollCloner = this;
    }

    private void OnDisable()
    {
        GameFlow.PaperdollCloner = null;
        GameFlow.PaperDollCam = null;
        GameFlow.PaperDollMonkey = null;
    }

    private void OnApplicationQuit()
    {
        GameFlow.PaperdollCloner = null;
        GameFlow.PaperDollCam = null;
        GameFlow.PaperDollMonkey = null;
    }
}

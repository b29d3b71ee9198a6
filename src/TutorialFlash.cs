using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Swaps every material on the first child renderer for a copy using the tutorial flash shader and
/// pulses its emission until disabled.
/// </summary>
public class TutorialFlash : MonoBehaviour, IFlashableObject
{
    /// <summary>
    /// The flashable object.
    /// </summary>
    FlashableObject _flashableObject = null;

    /// <summary>
    /// The renderer.
    /// </summary>
    Renderer _renderer = null;

    /// <summary>
    /// The materials.
    /// </summary>
    List<Material> _materials = new List<Material>();

    /// <summary>
    /// Whether the flash copies are currently on the renderer.
    /// </summary>
    bool _flashMaterialsApplied = false;

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        // Keeps the original materials so OnDisable can put them back.
        _materials.AddRange(_renderer.materials);

        var materials = new Material[_renderer.materials.Length];

        // Changes materials shader
        for (int i = 0; i < materials.Length; i++)
        {
            // Each read of Renderer.materials gives fresh instances, so the copies are built from
            // new objects before the shader is changed.
            materials[i] = new Material(_renderer.materials[i]);
            materials[i].shader = GameFlow.TutorialManager.FlashableShaderMat.shader;
        }

        _renderer.materials = materials;
        _flashMaterialsApplied = true;

        _flashableObject = new FlashableObject();
        // int.MaxValue cycles makes it flash for as long as the object is enabled.
        _flashableObject.Start(int.MaxValue, Color.black, Color.grey, TutorialData.GLOW_SPEED, this, false, false, null);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
        if(_flashableObject != null)
            _flashableObject.Update(Time.deltaTime);
    }

    /// <summary>
    /// Ons the disable.
    /// </summary>
    public void OnDisable()
    {
        if (!_flashMaterialsApplied)
            return;
        _flashMaterialsApplied = false;

        // Destroys the flash copies before restoring the originals so they are not left behind on
        // each disable.
        for (int i = 0; i < _materials.Count; i++)
        {
            var material = _renderer.materials[i];
            Destroy(material);
        }

        _renderer.materials = _materials.ToArray();
    }

    /// <summary>
    /// I set color.
    /// </summary>
    /// <param name="color">Color.</param>
    public void ISetColor(Color color)
    {
        for (int i = 0; i < _renderer.materials.Length; i++)
        {
            // Sets the color on the flash shader's _Emission property of each material.
            _renderer.materials[i].SetColor("_Emission", color);
        }
    }
}

/*
 * Holds prefab names for the default legs and torso, per-gender hair and head-shape choices, and
 * per-gender fur and skin textures.
 */
using UnityEngine;

public class BodyPart : MonoBehaviour 
{
    public string LegsDefault;
    public string TorsoDefault;
    public string[] HairMale;
    public string[] HairFemale;
    public string[] HeadShapeMale;
    public string[] HeadShapeFemale;
    public Texture[] FurTexturesMale;
    public Texture[] FurTexturesFemale;
    public Texture[] SkinTexturesMale;
    public Texture[] SkinTexturesFemale;
}

/*
 * Captures a Unity material's shader and the few properties that a known shader uses, so the
 * material can be described, compared by name and rebuilt later. The constructor rejects
 * unsupported shaders. It then fills the typed parameter lists according to which of three shader
 * groups the shader belongs to. GenerateMaterial replays those lists onto a new Material and names
 * it with ToString. Shader names are always compared after SafeShaderName turns backslashes,
 * slashes, dots and spaces into underscores. SupportedShaderNames is indexed by the
 * SupportedShaders enum, so the two must stay in the same order.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEditor;

/*
 * Material Parameter Matching Helper class to process materials from a2m
 */ 

[System.Serializable]
public class MaterialParameterMatching
{
    /// <summary>
    /// Shader the parameters belong to; GenerateMaterial creates the output material from it, and
    /// HasColor and HasAlpha inspect its name.
    /// </summary>
    public Shader Shader;
    public List<ColorParam> ColorParams = new List<ColorParam>();       
    public List<Vector2Param> Vector2Params = new List<Vector2Param>();
    public List<Vector3Param> Vector3Params = new List<Vector3Param>();    	
    public List<TextureParam> TextureParams = new List<TextureParam>();
    public List<FloatParam> FloatParams = new List<FloatParam>();
    /// <summary>
    /// Throws MaterialUnsupportedException, after logging the material, when IsSupported fails, so
    /// every constructed instance holds a shader from the supported list; each of the six supported
    /// names falls into one of the three branches below.
    /// </summary>
    public MaterialParameterMatching(Material matSrc)
    {
        if (!IsSupported(matSrc))
        {
			Debug.LogError (matSrc);
            throw new MaterialUnsupportedException();
        }

        // The list is rebuilt on every property read, so it is fetched once here and then indexed
        // by enum value.
        List<string>slist = SupportedShaderNames;
        string shaderName = SafeShaderName(matSrc.shader);
		Shader = matSrc.shader;
        if (ColorParams==null) ColorParams = new List<ColorParam>();
        if (TextureParams == null) TextureParams = new List<TextureParam>();
        if (FloatParams == null) FloatParams = new List<FloatParam>();
        
        // Diffuse/Vertexlit: _Color and _MainTex
        if (shaderName == slist[(int)SupportedShaders.Diffuse] ||
            shaderName==slist [(int)SupportedShaders.Vertexlit]) 
        {
            Shader = matSrc.shader;   
            // The _MainTex slot is cast to Texture2D; an empty slot stores a null value, which
            // ToString prints as "null".
            Texture2D tex2d = (Texture2D)matSrc.GetTexture("_MainTex");
            TextureParams.Add(new TextureParam("_MainTex", tex2d));
            ColorParams.Add(new ColorParam("_Color", matSrc.GetColor("_Color")));
         }
        // Transparent_Cutout_Diffuse: _Cutoff, _MainTex and _Color
        else if (shaderName == slist[(int)SupportedShaders.Transparent_Cutout_Diffuse] ||
            shaderName == slist[(int)SupportedShaders.Nature_Vegetation_Two_Pass_unlit])
        {
            // Cutout and vegetation shaders also store the _Cutoff float next to the texture and
            // main colour.
            Texture2D tex2d = (Texture2D)matSrc.GetTexture("_MainTex");
            TextureParams.Add(new TextureParam("_MainTex", tex2d));
            ColorParams.Add(new ColorParam("_Color", matSrc.GetColor("_Color")));
            FloatParams.Add(new FloatParam("_Cutoff", matSrc.GetFloat("_Cutoff")));
        }
        // handle the Maya materials
        else if (shaderName == slist[(int)SupportedShaders.Maya_Vertexlit_VertexLit] ||
                shaderName == slist[(int) SupportedShaders.Maya_Vertexlit_Alpha_VertexLit])
        {
            // Maya vertex-lit shaders add the specular colour, emission colour and shininess to
            // the texture and main colour.
            Texture2D tex2d = (Texture2D)matSrc.GetTexture("_MainTex");
            TextureParams.Add(new TextureParam("_MainTex", tex2d));
            ColorParams.Add(new ColorParam("_Color", matSrc.GetColor("_Color")));
            ColorParams.Add(new ColorParam("_SpecColor", matSrc.GetColor("_SpecColor")));
            ColorParams.Add(new ColorParam("_Emission", matSrc.GetColor("_Emission")));
            FloatParams.Add(new FloatParam("_Shininess", matSrc.GetFloat("_Shininess")));
        }
    }

    /// <summary>
    /// Entries are stored in SafeShaderName form; for example "Maya Vertexlit/VertexLit" becomes
    /// "Maya_Vertexlit_VertexLit", and a shader named "Transparent/Cutout/Diffuse" would match the
    /// second entry after the same conversion. Position n must correspond to SupportedShaders value
    /// n.
    /// </summary>
    public static List<string>SupportedShaderNames
    {
        get
        {
            List<string> shdnames = new List<string>();
            shdnames.Add("Diffuse");
            shdnames.Add("Transparent_Cutout_Diffuse");
            shdnames.Add(SafeShaderName("Nature/Vegetation Two Pass unlit"));  
            shdnames.Add(SafeShaderName("Maya Vertexlit/VertexLit"));  
            shdnames.Add(SafeShaderName("Maya Vertexlit/Alpha VertexLit"));  
            shdnames.Add("VertexLit");  
            return shdnames;
        }
    }

    /// <summary>
    /// Indexes into SupportedShaderNames; the values run from 0 to 5 in list order.
    /// </summary>
    public enum SupportedShaders
    {
        Diffuse=0,
        Transparent_Cutout_Diffuse,
        Nature_Vegetation_Two_Pass_unlit,    
        Maya_Vertexlit_VertexLit,
        Maya_Vertexlit_Alpha_VertexLit,
        Vertexlit
    }

    /// <summary>
    /// Name and value pairs marked serializable so Unity can store the captured parameters with the
    /// owning object.
    /// </summary>
    [System.Serializable]
    public class TextureParam
    {
        public string Name;
        public Texture2D Value;

        public TextureParam(string name, Texture2D value)
        {
            Name = name;
            Value = value;
        }
    }


    [System.Serializable]
    public class ColorParam
    {
        public string Name;
        public Color Value;

        public ColorParam(string name, Color value)
        {
            Name = name;
            Value = value;
        }
    }
    [System.Serializable]
    public class Vector2Param
    {
        public string Name;
        public Vector2 Value;
    }

    [System.Serializable]
    public class Vector3Param
    {
        public string Name;
        public Vector3 Value;
    }

    [System.Serializable]
    public class FloatParam
    {
    	public string Name;
    	public float Value;

        public FloatParam(string name, float value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Builds a compact signature. For example, a Diffuse material with texture "rock" and a white
    /// colour gives "S(Diffuse)T(_MainTex=rock)C(_Color=1.000 1.000 1.000 1.000)V(VNUV)". Colours
    /// and floats are rounded to three decimals, so values that differ only below that produce the
    /// same text.
    /// </summary>
    public override string ToString()
    {
        string str = string.Empty;
        if (Shader != null)
        {
            str += "S(" + SafeShaderName(Shader) + ")";
        }
        if (TextureParams != null)
        {
            foreach (TextureParam s in TextureParams)
            {
                str += string.Format("T({0}={1})", s.Name, s.Value != null ? s.Value.name : "null");
            }
        }
        if (ColorParams != null)
        {
            foreach (ColorParam s in ColorParams)
            {
                str += string.Format("C({0}={1:0.000} {2:0.000} {3:0.000} {4:0.000})",
                    s.Name, s.Value.r, s.Value.g, s.Value.b, s.Value.a);
            }
        }
        if (FloatParams != null)
        {
            foreach (FloatParam s in FloatParams)
            {
                str += string.Format("F({0}={1:0.000})", s.Name, s.Value);
            }
        }
        str += GetVertexComponentsStr ();
        return str;
    }

	/// <summary>
	/// HasUV1 and HasUV2 are always false, so the result is "V(VNUVC)" for vertex-lit shaders and
	/// "V(VNUV)" otherwise.
	/// </summary>
	public string GetVertexComponentsStr()
	{
		return "V(VNUV"+(HasUV1?"UV1":string.Empty) + (HasUV2 ? "UV2" : string.Empty)+(HasColor?"C":string.Empty)+")";
    }

    /// <summary>
    /// Replaces only the first _MainTex entry; if there is none, nothing changes.
    /// </summary>
    public void SwitchMainTexture(Texture2D tex)
	{
		foreach (TextureParam tp in TextureParams) {
			if (tp.Name=="_MainTex")
			{
				tp.Value = tex;
				break;
			}
		}
	}

	/// <summary>
	/// Creates a new Material on each call and applies only the texture, colour and float
	/// parameters. The name is the ToString signature, so equal parameter sets yield equal names.
	/// </summary>
	public Material GenerateMaterial()
    {
        Material outputMat = new Material(Shader);
        if (TextureParams != null)
        {
            foreach (TextureParam s in TextureParams)
            {
                outputMat.SetTexture(s.Name, s.Value);
            }
        }
        if (ColorParams != null)
        {
            foreach (ColorParam s in ColorParams)
            {
                outputMat.SetColor(s.Name, s.Value);
            }
        }
        if (FloatParams != null)
        {
            foreach (FloatParam s in FloatParams)
            {
                outputMat.SetFloat(s.Name, s.Value);
            }
        }
		outputMat.name = ToString();
        return outputMat;
    }


    /// <summary>
    /// A null material or a null shader counts as unsupported.
    /// </summary>
    public static bool IsSupported(Material mat)
    {
        if (mat == null) return false;
        return IsSupported(mat.shader);
    }
    public static bool IsSupported(Shader shd)
    {
        if (shd == null) return false;
        string str = SafeShaderName(shd);
        if (SupportedShaderNames.Contains(str))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps backslash, slash, dot and space to underscores; for example "Nature/Vegetation Two Pass
    /// unlit" becomes "Nature_Vegetation_Two_Pass_unlit". Other characters and letter case are
    /// kept.
    /// </summary>
    public static string SafeShaderName(string key)
    {
        key = key.Replace("\\", "_"); ;
        key = key.Replace("/", "_");
        key = key.Replace(".", "_");
        key = key.Replace(" ", "_");
        return key;
    }
    /// <summary>
    /// A null shader yields the text "null", which matches no supported name.
    /// </summary>
    public static string SafeShaderName(Shader shd)
    {
        if (shd == null)
            return "null";
        return SafeShaderName(shd.name);
    }
    /// <summary>
    /// Handles only the Diffuse shader, copying its _Color. For any other shader it logs an error
    /// and returns an empty block.
    /// </summary>
    public static MaterialPropertyBlock GetMaterialPropertyBlockFromMaterial(Material mat)
    {
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        string shdname =SafeShaderName( mat.shader);
        if (shdname == "Diffuse")
        {
            mpb = new MaterialPropertyBlock();
            Color col = mat.GetColor("_Color");
            mpb.AddColor ("_Color",col);
        }
		else
		{
			Debug.LogError("GetMaterialPropertyBlockFromMaterial: Unsupported shader:"+shdname);
		}
        return mpb;
    }

	public class MaterialsDoNotMatchException:System.Exception
	{
		public MaterialsDoNotMatchException ()
		{
		}

	}
    /// <summary>
    /// Requires every material to share the first one's shader name and throws
    /// MaterialsDoNotMatchException otherwise. It then returns the first material itself. An empty
    /// array fails at materials[0].
    /// </summary>
    public static Material GetAverageMaterial(Material[]materials,float ftreshold)
	{
		// Check the materials properties
		Shader shd = materials [0].shader;
		string shdname = SafeShaderName (shd);


		foreach (Material mat in materials) 
		{
			string thisshadername = SafeShaderName(mat.shader);
			if (thisshadername!=shdname)
			{
				throw new MaterialsDoNotMatchException();

			}
		}
		return materials[0];
	}
	public class MaterialUnsupportedException:System.Exception
	{
		public MaterialUnsupportedException ()
		{
		}

	}

	public bool HasUV1
	{
		get 
		{
			return false;
		}
	}
	public bool HasUV2
	{
		get 
		{
			return false;
		}
	}
	/// <summary>
	/// Uses a case-insensitive substring test, so Vertexlit and both Maya shaders report vertex
	/// colour; for example "maya_vertexlit_alpha_vertexlit" contains "vertexlit".
	/// </summary>
	public bool HasColor
	{
		get 
		{
			string shdname = SafeShaderName (Shader);
			if (shdname.ToLower().Contains("vertexlit"))
				return true;
			else
				return false;
		}
	}
	public bool HasAlpha
	{
		get
		{
			return ShaderHasAlpha(Shader);
		}
	}

	/// <summary>
	/// Infers alpha from the lower-cased name containing "transparent", "alpha" or "vegetation". A
	/// null shader logs a warning and returns false.
	/// </summary>
	public static bool ShaderHasAlpha(Shader shd)
	{
		if (shd == null)
		{
			Debug.LogWarning("ShaderHasAlpha called on null shader");
			return false;
		}
		string shdname = SafeShaderName(shd).ToLower();
		if (shdname.Contains ("transparent") || shdname.Contains ("alpha") || shdname.Contains ("vegetation"))
			return true;
		else
			return false;
	}

}

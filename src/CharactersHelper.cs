/*
 * Builds floating name tags for characters: a name string is rendered to a texture through a
 * temporary camera, combined side by side with up to three optional icon textures, and shown on a
 * flat quad mesh attached as a child object named NameTagObject at a given offset. AddNameTagMesh
 * makes a fresh mesh per tag, while AddNameTagMeshDebug reuses one static mesh while tag sizes
 * stay equal. Both first remove any existing tag through DestroyNameTag, which also frees that
 * tag's texture and material. Static fields hold the last created renderer and GUIText and are
 * shared by all callers. The class also maps an item description to the animation name to play
 * when the item is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A2m.Server;
using UnityEngine;
using Object = UnityEngine.Object;
using TextureFormat = UnityEngine.TextureFormat;

public static class CharactersHelper
{
    /// <summary>
    /// Used both to name the created child and to find it again in DestroyNameTag, so the two
    /// lookups stay matched.
    /// </summary>
    private static string _nameTagObjectName = "NameTagObject";
    /// <summary>
    /// Combined with the doubling in the mesh code, each texture pixel gives 0.01 units of
    /// half-extent, so the quad spans 0.02 units per pixel.
    /// </summary>
    private static float _textureToMeshScale = 0.005f;
    public static Vector3 DefaultNameTagOffset = new Vector3(0f, 1.8f, -0.5f);
    /// <summary>
    /// Shared by the tags that AddNameTagMeshDebug creates; it is built from a tag texture's size
    /// and built again for a texture of another size.
    /// </summary>
    private static Mesh _tagMesh = null;
    /// <summary>
    /// Overwritten on each tag creation, so it refers only to the most recent tag's renderer.
    /// </summary>
    private static MeshRenderer _tagMeshRenderer;

    public static string GetNameTagObjectName()
    {
        return _nameTagObjectName;
    }

    /// <summary>
    /// Holds the GUIText of the most recent GenerateStringTexture call; its GameObject is destroyed
    /// before that call returns.
    /// </summary>
    private static GUIText _text;

    public static GameObject AddNameTagMesh(GameObject gameObject, Material nameTagMaterial, string name, Color fontColor,
        int fontSizeIndex, Vector3 nameTagOffset, Texture2D firstIcon, Texture2D secondIcon, Texture2D thirdIcon)
    {
        // A null target or material, or an empty name, yields null and creates nothing, not even
        // the text texture.
        if (gameObject == null || nameTagMaterial == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        Texture2D textTexture = GenerateStringTexture(name, fontColor, fontSizeIndex);
        Texture2D nameTagTexture = textTexture;

        // Each present icon adds its width plus a 2-pixel gap to the total width computed below;
        // e.g. text 100 wide and only a 16-wide first icon give 2+100+2+18 = 122.
        bool hasFirstIcon = firstIcon != null;
        bool hasSecondIcon = secondIcon != null;
        bool hasThirdIcon = thirdIcon != null;


        // calculating texture width
        int totalWidth = 2 + textTexture.width + 2 +
                         (hasFirstIcon ? (firstIcon.width + 2) : 0) +
                         (hasSecondIcon ? (secondIcon.width + 2) : 0) +
                         (hasThirdIcon ? (thirdIcon.width + 2) : 0);
        // finding max height
        List<int> heights = new List<int>();
        // Missing icons contribute 0, so after sorting the last entry is the tallest present item;
        // text 20 high with a 16-high icon gives 20, then 22 with the border.
        heights.Add(textTexture.height);
        heights.Add(hasFirstIcon ? firstIcon.height : 0);
        heights.Add(hasSecondIcon ? secondIcon.height : 0);
        heights.Add(hasThirdIcon ? thirdIcon.height : 0);
        heights.Sort();
        int height = heights[heights.Count - 1];
        // adding 2 pixels to height for top and bottom borders
        height += 2;

        nameTagTexture = new Texture2D(totalWidth, height, textTexture.format, false);
        // Every pixel starts transparent so the 2-pixel gaps and the space above and below shorter
        // items stay see-through.
        Color[] clearPixels = Enumerable.Repeat(Color.clear, nameTagTexture.width * nameTagTexture.height).ToArray();
        nameTagTexture.SetPixels(clearPixels);
        // setting 2 pixel offset
        int offsetX = 2;
        int offsetY = 0;
        nameTagTexture.SetPixels(0, 0, nameTagTexture.width, nameTagTexture.height, clearPixels);
        // Items go left to right as second icon, first icon, text, third icon, each followed by a
        // 2-pixel gap; in the 122-wide example the first icon fills x 2 to 17, the text fills 20
        // to 119, and the last 2 columns stay clear.
        if (hasSecondIcon)
        {
            // Centering uses integer division: in a 22-high texture a 16-high icon starts at row 3
            // and 20-high text at row 1.
            offsetY = (height - secondIcon.height) / 2;
            nameTagTexture.SetPixels(offsetX, offsetY, secondIcon.width, secondIcon.height, secondIcon.GetPixels());
            offsetX += secondIcon.width + 2;
        }
        if (hasFirstIcon)
        {
            offsetY = (height - firstIcon.height) / 2;
            nameTagTexture.SetPixels(offsetX, offsetY, firstIcon.width, firstIcon.height, firstIcon.GetPixels());
            offsetX += firstIcon.width + 2;
        }
        offsetY = (height - textTexture.height) / 2;
        nameTagTexture.SetPixels(offsetX, offsetY, textTexture.width, textTexture.height, textTexture.GetPixels());
        offsetX += textTexture.width + 2;
        // The temporary string texture is no longer needed once copied; the icon textures passed
        // in are left untouched.
        Object.Destroy(textTexture);
        if (hasThirdIcon)
        {
            offsetY = (height - thirdIcon.height) / 2;
            nameTagTexture.SetPixels(offsetX, offsetY, thirdIcon.width, thirdIcon.height, thirdIcon.GetPixels());
            offsetX += thirdIcon.width + 2;
        }
        // Apply uploads the SetPixels changes; without it the texture the material shows would not
        // hold the composed image.
        nameTagTexture.Apply();
		
		// scale 
        float spriteScale = (nameTagTexture.width << 1) * _textureToMeshScale;
        float spriteHeight = (nameTagTexture.height << 1) * _textureToMeshScale;

        // vertices
        var vertices = new Vector3[4];
        var normales = new Vector3[4];
        var uv = new Vector2[4];
        var tri = new int[6];

        // Corners are 0 bottom-left, 1 top-left, 2 bottom-right, 3 top-right; the UVs below use
        // the same order so the whole texture spans the quad upright.
        vertices[0] = new Vector3(-spriteScale, -spriteHeight, 0f);
        vertices[1] = new Vector3(-spriteScale, spriteHeight, 0f);
        vertices[2] = new Vector3(spriteScale, -spriteHeight, 0f);
        vertices[3] = new Vector3(spriteScale, spriteHeight, 0f);


        // Both triangles (0,1,3) and (0,3,2) run clockwise when seen from -z, which Unity treats
        // as the front face, matching the -forward normals.
        tri[0] = 0;
        tri[1] = 1;
        tri[2] = 3;
        tri[3] = 0;
        tri[4] = 3;
        tri[5] = 2;

        for (int i = 0; i < normales.Length; i++)
        {
            normales[i] = -Vector3.forward;
        }

        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 0);
        uv[3] = new Vector2(1, 1);

        Mesh m = new Mesh();
        m.name = "NameTagMesh";
        m.vertices = vertices;
        m.triangles = tri;
        m.uv = uv;
        m.normals = normales;

        // Removing the old tag here means calling again on the same character replaces its tag
        // instead of stacking a second one.
        DestroyNameTag(gameObject);

        GameObject obj = new GameObject(_nameTagObjectName);

        _tagMeshRenderer = (MeshRenderer)obj.AddComponent("MeshRenderer");
        MeshFilter mf = (MeshFilter)obj.AddComponent("MeshFilter");

        _tagMeshRenderer.material = nameTagMaterial;
        _tagMeshRenderer.material.mainTexture = nameTagTexture;

        _tagMeshRenderer.castShadows = false;
        _tagMeshRenderer.receiveShadows = false;

        mf.sharedMesh = m;

        // Parenting first makes localPosition an offset from the character; the rotation is then
        // set in world space, so the tag starts unrotated in the world whatever way the character
        // faces.
        obj.transform.parent = gameObject.transform;
        obj.transform.localPosition = nameTagOffset;
        obj.transform.eulerAngles = Vector3.zero;

        return obj;
    }


    /// <summary>
    /// Differs from AddNameTagMesh: the quad mesh is shared through _tagMesh by tags of one size.
    /// </summary>
    public static GameObject AddNameTagMeshDebug(GameObject gameObject, Material nameTagMaterial, string name, Color fontColor,
        int fontSizeIndex, Vector3 nameTagOffset, Texture2D firstIcon, Texture2D secondIcon, Texture2D thirdIcon)
    {
        if (gameObject == null || nameTagMaterial == null || string.IsNullOrEmpty(name))
        {
            return null;
        }
        
        Texture2D textTexture = GenerateStringTexture(name, fontColor, fontSizeIndex);

        bool hasFirstIcon = firstIcon != null;
        bool hasSecondIcon = secondIcon != null;
        bool hasThirdIcon = thirdIcon != null;


        // calculating texture width
        int totalWidth = 2 + textTexture.width + 2 +
                         (hasFirstIcon ? (firstIcon.width + 2) : 0) +
                         (hasSecondIcon ? (secondIcon.width + 2) : 0) +
                         (hasThirdIcon ? (thirdIcon.width + 2) : 0);
        // finding max height
        List<int> heights = new List<int>();
        heights.Add(textTexture.height);
        heights.Add(hasFirstIcon ? firstIcon.height : 0);
        heights.Add(hasSecondIcon ? secondIcon.height : 0);
        heights.Add(hasThirdIcon ? thirdIcon.height : 0);
        heights.Sort();
        int height = heights[heights.Count - 1];
        // adding 2 pixels to height for top and bottom borders
        height += 2;

        
        Texture2D nameTagTexture = new Texture2D(totalWidth, height, textTexture.format, false);
        Color[] clearPixels = Enumerable.Repeat(Color.clear, nameTagTexture.width * nameTagTexture.height).ToArray();
        nameTagTexture.SetPixels(clearPixels);
        // setting 2 pixel offset
        int offsetX = 2;
        int offsetY = 0;
        nameTagTexture.SetPixels(0, 0, nameTagTexture.width, nameTagTexture.height, clearPixels);
        if (hasSecondIcon)
        {
            offsetY = (height - secondIcon.height) / 2;
            nameTagTexture.SetPixels(offsetX, offsetY, secondIcon.width, secondIcon.height, secondIcon.GetPixels());
            offsetX += secondIcon.width + 2;
        }
        if (hasFirstIcon)
        {
            offsetY = (height - firstIcon.height) / 2;
            nameTagTexture.SetPixels(offsetX, offsetY, firstIcon.width, firstIcon.height, firstIcon.GetPixels());
            offsetX += firstIcon.width + 2;
        }
        offsetY = (height - textTexture.height) / 2;
        nameTagTexture.SetPixels(offsetX, offsetY, textTexture.width, textTexture.height, textTexture.GetPixels());
        offsetX += textTexture.width + 2;
        Object.Destroy(textTexture);
        if (hasThirdIcon)
        {
            offsetY = (height - thirdIcon.height) / 2;
            nameTagTexture.SetPixels(offsetX, offsetY, thirdIcon.width, thirdIcon.height, thirdIcon.GetPixels());
            offsetX += thirdIcon.width + 2;
        }
        nameTagTexture.Apply();
        
        // The shared mesh is rebuilt only when its top-right corner differs from the one this
        // texture needs, e.g. (1.22, 0.22, 0) for 122 by 22; tags already using an older mesh keep
        // that Mesh object.
        if (_tagMesh == null || _tagMesh.vertices[3] != new Vector3((nameTagTexture.width << 1) * _textureToMeshScale, (nameTagTexture.height << 1) * _textureToMeshScale, 0f))
        {
			// scale 
	        float spriteScale = (nameTagTexture.width << 1) * _textureToMeshScale;
	        float spriteHeight = (nameTagTexture.height << 1) * _textureToMeshScale;
	
	        // vertices
	        var vertices = new Vector3[4];
	        var normales = new Vector3[4];
	        var uv = new Vector2[4];
	        var tri = new int[6];
	
	        vertices[0] = new Vector3(-spriteScale, -spriteHeight, 0f);
	        vertices[1] = new Vector3(-spriteScale, spriteHeight, 0f);
	        vertices[2] = new Vector3(spriteScale, -spriteHeight, 0f);
	        vertices[3] = new Vector3(spriteScale, spriteHeight, 0f);


	        tri[0] = 0;
	        tri[1] = 1;
	        tri[2] = 3;
	        tri[3] = 0;
	        tri[4] = 3;
	        tri[5] = 2;

	        for (int i = 0; i < normales.Length; i++)
	        {
	            normales[i] = -Vector3.forward;
	        }

	        uv[0] = new Vector2(0, 0);
	        uv[1] = new Vector2(0, 1);
	        uv[2] = new Vector2(1, 0);
	        uv[3] = new Vector2(1, 1);

	        _tagMesh = new Mesh();
	        _tagMesh.name = "NameTagMesh";
	        _tagMesh.vertices = vertices;
	        _tagMesh.triangles = tri;
	        _tagMesh.uv = uv;
	        _tagMesh.normals = normales;
        }

        DestroyNameTag(gameObject);

        GameObject obj = new GameObject(_nameTagObjectName);

        _tagMeshRenderer = (MeshRenderer)obj.AddComponent("MeshRenderer");
        MeshFilter mf = (MeshFilter)obj.AddComponent("MeshFilter");

        _tagMeshRenderer.material = nameTagMaterial;
        _tagMeshRenderer.material.mainTexture = nameTagTexture;

        _tagMeshRenderer.castShadows = false;
        _tagMeshRenderer.receiveShadows = false;

        // Every tag made while the size stays the same shares this one Mesh, so editing its
        // vertices would resize all of them at once.
        mf.sharedMesh = _tagMesh;

        obj.transform.parent = gameObject.transform;
        obj.transform.localPosition = nameTagOffset;
        obj.transform.eulerAngles = Vector3.zero;

        return (_tagMesh != null) ? null : obj;
    }

    public static void DestroyNameTag(GameObject gameObject)
    {
        // Does nothing for a null object or one without a child named NameTagObject.
        if (gameObject != null)
        {
            Transform nameTag = gameObject.transform.FindChild(_nameTagObjectName);
            if (nameTag == null || nameTag.gameObject == null)
            {
                return;
            }
            if (nameTag)
            {
                // The tag texture is created per tag by the Add methods, so it is destroyed here
                // along with the material; only the first MeshRenderer found is cleaned.
                MeshRenderer[] renderers = nameTag.gameObject.GetComponentsInChildren<MeshRenderer>();
                if (renderers.Count() > 0)
                {
                    UnityEngine.Object.Destroy(renderers[0].material.mainTexture);
                    renderers[0].material.mainTexture = null;
                    UnityEngine.Object.Destroy(renderers[0].material);
                    renderers[0].material = null;
                }
                
                // Detaching matters because Object.Destroy takes effect at the end of the frame:
                // an unparented tag can no longer be found by name, so a tag added in the same
                // frame is not mistaken for the old one.
                nameTag.transform.parent = null;
                nameTag.parent = null;
                UnityEngine.Object.Destroy(nameTag.gameObject);
                UnityEngine.Object.Destroy(nameTag);
            }
        }
    }

    /// <summary>
    /// Renders the string with a throwaway GUIText and camera into a RenderTexture and copies it
    /// into a new ARGB32 Texture2D that the caller then owns.
    /// </summary>
    private static Texture2D GenerateStringTexture(string name, Color fontColor, int fontSizeIndex)
    {
        // Font indices outside 0 to 4 are pulled into range, e.g. 7 becomes 4 and -1 becomes 0,
        // which relies on TextProcessor.Fonts having at least five entries.
        fontSizeIndex = Mathf.Clamp(fontSizeIndex, 0, 4);
        // Creating Correct Text Object
        GameObject obj = new GameObject("GUIText");
        _text = (GUIText)obj.AddComponent("GUIText");
        // Layer 20 together with the culling mask set below makes the temporary camera draw only
        // this text.
        obj.layer = 20;
        _text.text = name;
        _text.pixelOffset = new Vector2(0f, 2f);
        _text.anchor = TextAnchor.MiddleCenter;
        _text.font = GameFlow.TextProcessor.Fonts[fontSizeIndex];
        // The font material is shared, so its color is set to fontColor just for this render and
        // restored after the pixels are read.
        Color colorSaved = GameFlow.TextProcessor.Fonts[fontSizeIndex].material.color;
        GameFlow.TextProcessor.Fonts[fontSizeIndex].material.color = fontColor;
        // GUIText positions are in viewport coordinates, so 0.5, 0.5 with a centred anchor puts
        // the text in the middle of the camera's view.
        obj.transform.position = new Vector3(0.5f, 0.5f, 0f);
        // Creating Temporary Camera
        GameObject cameraObj = new GameObject("Temp Camera");
        Camera cameraComp = (Camera)cameraObj.AddComponent("Camera");
        cameraComp.name = "GUIText Camera";
        cameraObj.AddComponent("GUILayer");
        // Creating Temporary Render Texture
        Rect r = _text.GetScreenRect(cameraComp);
        RenderTexture renderedTexture = new RenderTexture((int)r.width + 4, (int)r.height, 32);
        renderedTexture.name = "GUIText Render Texture";
        cameraComp.targetTexture = renderedTexture;
        // ReadPixels copies from RenderTexture.active, so it must point at this render target
        // before the read; it is reset to null afterwards.
        RenderTexture.active = renderedTexture;
        // Saving Needed Data
        cameraComp.backgroundColor = Color.clear;
        cameraComp.cullingMask = 1 << obj.layer;
        // Rendering Text
        cameraComp.Render();
        Texture2D newTexture = new Texture2D(renderedTexture.width, renderedTexture.height,
            UnityEngine.TextureFormat.ARGB32, false);
        newTexture.ReadPixels(new Rect(0.0f, 0.0f, renderedTexture.width, renderedTexture.height), 0, 0);
        newTexture.Apply();
        RenderTexture.active = null;
        // Removing Temp Camera and rendering texture
        Object.Destroy(cameraObj);
        Object.Destroy(obj);
        Object.Destroy(renderedTexture);
        GameFlow.TextProcessor.Fonts[fontSizeIndex].material.color = colorSaved;
        cameraObj = null;
        obj.layer = 0;
        obj = null;
        renderedTexture = null;
        return newTexture;
    }

    /// <summary>
    /// Returns an empty string for null; otherwise the first matching test wins, so an item whose
    /// action is Shoot gets USE_GunShot01 even in the Books category, sub-category tests decide
    /// only when no action or category test matched, and anything left gets USE_UseItem.
    /// </summary>
    public static string GetAnimNameToUse(ItemDescription itemDescription)
    {
        string animationName = string.Empty;
        if (itemDescription != null)
        {
            if (itemDescription.ItemActionType == ItemActionType.Shoot)
                animationName = "USE_GunShot01";
            else if (itemDescription.ItemActionType == ItemActionType.Throw)
                animationName = "USE_Drop01";
            else if (itemDescription.ItemActionType == ItemActionType.Drink)
                animationName = "USE_DrinkPotion01";
            else if (itemDescription.ItemActionType == ItemActionType.Scroll ||
                     itemDescription.CategoryId == ItemCategory.Books)
                animationName = "USE_OpenScroll";
            else if (itemDescription.ItemActionType == ItemActionType.Eat)
                animationName = "USE_Eat01";
            else if (itemDescription.ItemActionType == ItemActionType.OpenWith)
                animationName = "USE_Attack1Hand01";
            else if (itemDescription.ItemActionType == ItemActionType.Throw_Individual)
                animationName = "USE_Throw02";
            else if (itemDescription.ItemActionType == ItemActionType.GiftBox ||
                     itemDescription.CategoryId == ItemCategory.GiftBox)
                animationName = "USE_GiftBox01";
            else if (itemDescription.ItemActionType == ItemActionType.Melee_Individual)
                animationName = "USE_Attack1Hand01";
            else if(itemDescription.ItemActionType == ItemActionType.GrowPet)
            {
                animationName = "USE_PetFeeding";
            }
            else if(itemDescription.SubCategoryId == ItemSubCategory.AbstractPackage)
                animationName = "USE_Package01";
            else if (itemDescription.SubCategoryId == ItemSubCategory.Lootbox)
                animationName = "USE_SurpriseBag";
            else
                animationName = "USE_UseItem";
        }
        return animationName;
    }
}

/*
 * Attaches a debug overlay to a game object. On Start it finds or creates a child carrying a
 * GameObjectDebugInfoGizmo, then adds Extension components chosen by whether the object has an
 * AnimationController, EnemyController or MeshFilter. SetField, RemoveField and Clear pass through
 * to that gizmo and do nothing while it is null, so calls made before Start are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectDebugInfo : MonoBehaviour 
{
	/// <summary>
	/// Base for per-object debug add-ons: Start looks up a GameObjectDebugInfo on the same object,
	/// and Update runs internalUpdate each frame only once that lookup has found one.
	/// </summary>
	public abstract class Extension : MonoBehaviour
	{
		protected GameObjectDebugInfo debugInfo;
		
		public void Start()
		{
			debugInfo = gameObject.GetComponent<GameObjectDebugInfo>();
		}
		
		public void Update()
		{
			if(debugInfo == null) return;
			
			internalUpdate();
		}
		
		protected abstract void internalUpdate();
	}
	
	private GameObjectDebugInfoGizmo debugGizmo = null;
	
	/// <summary>
	/// Created in Awake, which Unity runs before Start, so AddExtension always has a list to append
	/// to.
	/// </summary>
	private LinkedList<Extension> extensions;
	
	public void Awake()
	{
		extensions = new LinkedList<Extension>();
	}
	
	public void Destroy()
	{
		if(debugGizmo != null) Destroy(debugGizmo.gameObject);
		if(extensions == null || extensions.Count < 1) return;
		
		foreach(Extension e in extensions) Destroy(e);
	}
	
	public void Start () 
	{	
		debugGizmo = GetGizmo();
        // If a gizmo child already exists, Start returns here without creating another and without
        // adding any extensions.
        if ( debugGizmo != null ) return;
        debugGizmo = GameObjectDebugInfo.AddGizmo ( gameObject );
        if (gameObject.GetComponent<AnimationController>() != null)
		{
			AddExtension<AnimationDebugExtension>();
		}
		
        if (gameObject.GetComponent<EnemyController>() != null)
			AddExtension<EnemyDebugExtension>();
		
        if (gameObject.GetComponent<MeshFilter>() != null)
			AddExtension<BoundingBoxDebugExtension>();
	}
	
	private Extension AddExtension<ExtType>() where ExtType : Extension
	{
		// Added to this same game object, so the extension's own Start finds this component
		// through GetComponent.
		Extension ext = (Extension)gameObject.AddComponent<ExtType>();
		extensions.AddLast(ext);
		return ext;
	}
		
	private static GameObjectDebugInfoGizmo AddGizmo(GameObject go)
    {
        GameObject gizmoGO = new GameObject("GameObjectDebugInfo");
        GameObjectDebugInfoGizmo gizmo = gizmoGO.AddComponent<GameObjectDebugInfoGizmo>();
		gizmoGO.transform.parent = go.transform;
        return gizmo;
    }
	
	private GameObjectDebugInfoGizmo GetGizmo()
    {
        return GetComponentInChildren < GameObjectDebugInfoGizmo> ();
    }
	
	private static bool CanDisplayDebug(GameObject go)
    {
        if ( go == null ) return false;
        GameObjectDebugInfo debugInfoScript = go.GetComponent<GameObjectDebugInfo>();
        if ( debugInfoScript == null ) return false;
        // True only when the object has this component and its gizmo has been set, which happens
        // during Start.
        return ( debugInfoScript.debugGizmo != null );
    }
	
	public void SetField(string field, object value)
    {
        if ( debugGizmo != null )
		{
			debugGizmo.SetField( field, value );
		}
    }
    
    public void RemoveField(string field)
    {
        if ( debugGizmo != null )
		{
			debugGizmo.RemoveField( field );
		}
    }
	
	public void Clear()
	{
		if ( debugGizmo != null )
		{
			debugGizmo.Clear();
		}
	}

}

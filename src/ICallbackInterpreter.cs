/*
 * Base for components that map callback names to asset names, with helpers for names prefixed by
 * an index and '#'.
 */
using UnityEngine;

public abstract class ICallbackInterpreter : MonoBehaviour {
	protected ICallbackInterpreter() {
	}

	public virtual string GetAssociatedAssetName( string callbackName ) {
		return string.Empty;
	}
		
	public static string MangleName( int i, string name ) {
		// MangleName(2, "Shoot") gives "2#Shoot", and BaseName turns that back into "Shoot".
		return i + "#" + name;
	}
	
	public static bool IsMangled( string name ) {
		return name.Contains("#");
	}
	
	public static string BaseName( string name ) {
		if( IsMangled(name) ) {
			return name.Split('#')[1];
		}
		return name;
	}
}

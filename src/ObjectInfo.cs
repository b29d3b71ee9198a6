using UnityEngine;
using System.Collections.Generic;
using System;
 
public class ObjectInfo : IDisposable, ICloneable
{  
     
	private Vector3 _position; 
	public Vector3 PositionInstantiate;
	public Vector3 Rotation;
	public Vector3 Scale;
	 
	public Dictionary<Type,Dictionary<string,IComponentAttribute>> Attributes;
	
	public bool Selected;
	
	public ulong ObjectId;
	
	public string NeighborHexCode = String.Empty;
	
	public bool NeighborDiagonalMissing;
	
	public int NeighborGroupingIndex;
	
	public bool SkipBecauseNeighborGrouping;
	
	private List<Vector3> _extendedObjectBodyPositions = new List<Vector3>();	
	
	private PrefabInfo _prefab;
	
	private bool _disposed = false; 
	
	public ObjectInfo(PrefabInfo prefab)
	{
		_prefab = prefab;
		_position = new Vector3();
  		PositionInstantiate = new Vector3();
		Rotation = new Vector3();
		// Scale starts at 1, while every other vector starts at zero.
		Scale = new Vector3(1,1,1);
		Selected = false;
		Attributes = new Dictionary<Type,Dictionary<string,IComponentAttribute>>();
		_extendedObjectBodyPositions = new List<Vector3>();
		NeighborHexCode = string.Empty;
		NeighborDiagonalMissing = false;
		NeighborGroupingIndex = 0;
		SkipBecauseNeighborGrouping = false; 
	}
	
	// Position accessors
	public Vector3 Position
	{
		get { return _position; }
		set { _position = value; } 
	}
	public ScenePosition PositionInGrid
	{
		get
		{  
			Vector3 tempPos = _position; 
			if (Prefab != null && Prefab.IsLoaded)
			{  
				// Grid cells are measured without the prefab's instantiation offset, rounded to
				// whole cells. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
				// Example: position (5.4, 3.2) with offset (0.5, 0.2) gives cell (5, 3).
				tempPos = _position - Prefab.OffsetInstantiation;
			}
			else GameFlow.LogError("ObjectInfo.Position get: Prefab is null!");
			return new ScenePosition(Convert.ToInt32(Math.Round(tempPos.x)), Convert.ToInt32(Math.Round(tempPos.y)));
		}
		set
		{ 
			if (Prefab != null && Prefab.IsLoaded)
			{  
				ScenePosition scenePosition = value;
				Vector3 tempPos = new Vector3(scenePosition.X, scenePosition.Y, _position.z);
				// The offset is added back and z is kept. Without a loaded prefab the setter only
				// logs and the position stays unchanged.
				_position = tempPos + Prefab.OffsetInstantiation; 
			}
			else GameFlow.LogError("ObjectInfo.Position set: Prefab is null!");
		}
	}
	public Vector3 PositionInGridAsVector3
	{
		get {
			return new Vector3(PositionInGrid.X, PositionInGrid.Y, _position.z);
		}
	}
	
	public void AddToPositionInGrid(ScenePosition posAdd)
	{
		ScenePosition curPosition = PositionInGrid;
		// This goes through the rounding getter, so a fractional position snaps to a whole cell as
		// it moves.
		PositionInGrid = new ScenePosition(curPosition.X + posAdd.X, curPosition.Y + posAdd.Y);
	}
	
	public void AddToPosition(Vector3 posAdd)
	{
		Vector3 curPosition = Position;
		Position = new Vector3(curPosition.x + posAdd.x, curPosition.y + posAdd.y, curPosition.z + posAdd.z);
	}
	
	public List<Vector3> ExtendedObjectBodyPositions
	{
	  get { return _extendedObjectBodyPositions; }
	}
	
	// Prefab accessors
	public PrefabInfo Prefab
	{
		get { return _prefab; }
		set { _prefab = value; }
	}
	
	public object Clone()
	{
		ObjectInfo clone = new ObjectInfo(_prefab);
		
		clone.Position = this.Position;
		clone.PositionInstantiate = this.PositionInstantiate;
		clone.Rotation = this.Rotation;
		clone.Scale = this.Scale;
		clone.Selected = this.Selected;
		clone.ObjectId = this.ObjectId;
  	clone.NeighborHexCode = this.NeighborHexCode;
		clone.NeighborDiagonalMissing = this.NeighborDiagonalMissing;
		clone.NeighborGroupingIndex = this.NeighborGroupingIndex;
		clone.SkipBecauseNeighborGrouping = this.SkipBecauseNeighborGrouping;
		
		// Each attribute is cloned, so editing the copy leaves this instance's attributes
		// untouched. The prefab itself is shared.
		foreach(KeyValuePair<Type,Dictionary<string,IComponentAttribute>> componentKeyValuePair in this.Attributes)
		{
			Type t = componentKeyValuePair.Key; 
			
			clone.Attributes.Add(t, new Dictionary<string,IComponentAttribute>());
			
			foreach(KeyValuePair<string, IComponentAttribute> attributeKeyValuePair in componentKeyValuePair.Value)
			{ 
				clone.Attributes[t].Add(attributeKeyValuePair.Key, (IComponentAttribute)attributeKeyValuePair.Value.Clone());		
			}
		}
		
		// Vector3 is a struct, so the copied list holds independent values.
		foreach(Vector3 pos in _extendedObjectBodyPositions)
		{
			clone._extendedObjectBodyPositions.Add(pos);
		}
		
		return clone;
	}
	
	/// <summary>
	/// Returns a new list with the prefab's positions first, then the extended tiles. Changing the
	/// result does not affect this object.
	/// </summary>
	public List<Vector3> GetObjectBodyPositions(List<Vector3> prefabObjectBodyPositions)
	{
		List<Vector3> objectBodyPositions = new List<Vector3>(); 
		
		foreach(Vector3 pos in prefabObjectBodyPositions)
		{
			objectBodyPositions.Add(pos); 
		}
		
		foreach(Vector3 pos in _extendedObjectBodyPositions)
		{
		  objectBodyPositions.Add(pos); 
		}
		
		return objectBodyPositions;
	}
	
	/// <summary>
	/// Adds body tiles along the main axis toward toPoint, relative to this object's Position.
	/// </summary>
	public void AddObjectBodyPositionsInLine(ScenePosition fromPoint, ScenePosition toPoint)
	{ 
		float differenceX = toPoint.X - Position.x;
		float differenceY = toPoint.Y - Position.y;
		
		float differenceFromX = fromPoint.X - Position.x;
		float differenceFromY = fromPoint.Y - Position.y;
		
		ScenePosition dir = DraraRexMapGUI.GetDirAlignedToMainAxis(new Vector3(differenceX, differenceY, 0));
  	
		// This is the line going up and down
		if (dir.X == 0)
		{ 
			int incVal = 1;
			if (dir.Y < 0) incVal = -1;
			// Runs from 0 through dir.Y inclusive, stepping toward it. dir.Y = -3 adds y = 0, -1,
			// -2, -3. If dir is (0, 0), one tile at offset 0 is still added.
			for(int dirLoop = 0; dirLoop != dir.Y+incVal; dirLoop+=incVal)
			{ 
				// Offsets are relative to Position, not to the grid cell. The column comes from
				// fromPoint, while the length comes from toPoint.
				_extendedObjectBodyPositions.Add(new Vector3(differenceFromX, dirLoop, 0)); 
			}
		}
		// Line is this 7-invert-gamma and this L
		else 
		{ 
			int incVal = 1;
			if (dir.X < 0) incVal = -1;
			for(int dirLoop = 0; dirLoop != dir.X+incVal; dirLoop+=incVal)
			{
				// Points are appended with no duplicate check, so overlapping or repeated calls
				// add the same tile again.
				_extendedObjectBodyPositions.Add(new Vector3(dirLoop, differenceFromY, 0)); 
			}
		} 
	}
	
	// This function will set the object body positions based on the object being placed and the object
	// being clicked. It works for land or water tiles.
  // ex: (path)
  // Land1 is being placed
  // Land2 already exists on the spot where Land1 is being path placed
  // Land1 will then add the object body positions in the line from itself to the object Land2
	public virtual void SetObjectBodyPositions(ScenePosition pathPosition, PrefabInfo prefabToAdd)
	{
		float differenceX = pathPosition.X - Position.x;
		float differenceY = pathPosition.Y - Position.y;
		
		ScenePosition dir = DraraRexMapGUI.GetDirAlignedToMainAxis(new Vector3(differenceX, differenceY, 0));
		
		Vector3 prefabObjectSize = prefabToAdd.ObjectSize;
		ScenePosition prefabObjectSizeScenePosition = new ScenePosition(prefabObjectSize);
		
		// Only do line drawing if the object to add is a 1x1
    if (prefabObjectSizeScenePosition.X == 1 && prefabObjectSizeScenePosition.Y == 1)
    { 
    	AddObjectBodyPositionsInLine(new ScenePosition(Position), pathPosition); 
    }
    // This is the line going up and down
    else if (dir.X == 0)
    {
    	for(int yPosOffset = 0; yPosOffset < prefabObjectSizeScenePosition.X; yPosOffset+=1)
    	{ 
			AddObjectBodyPositionsInLine(
				new ScenePosition((int)Position.x + yPosOffset, (int)Position.y), pathPosition);
		} 
	}
		// Line is this 7-invert-gamma and this L
	else 
	{         
		for(int xPosOffset = 0; xPosOffset < prefabObjectSizeScenePosition.Y; xPosOffset+=1)
		{ 
			AddObjectBodyPositionsInLine(
				new ScenePosition((int)Position.x, (int)Position.y + xPosOffset), pathPosition);
		}
	} 
  } // End SetObjectBodyPositions
  
  public void UpdatePositionInGrid() 
  {
  }
  
  /// <summary>
  /// Replaces the stored set for each component type on the object. Types stored here but missing
  /// from the object are kept. OnUpdateAttributes is then called as a subclass hook.
  /// </summary>
  public void SetAttributesFromObject(GameObject gobj) 
  {  
	Component[] dataComponents = gobj.GetComponents(typeof(DataComponentAccessor)); 
	foreach(DataComponentAccessor dataComponent in dataComponents)
	{
	   Type componentType = dataComponent.GetType();	   
		Attributes[componentType] = dataComponent.Attributes;
	}	
	OnUpdateAttributes();
  }
  
  /// <summary>
  /// Brings the stored attributes in line with the object's components. Types and keys that are
  /// gone are dropped, and new ones are added.
  /// </summary>
  public void SmartUpdateComponentsAndAttributes(GameObject gobj)
  {
  	Component[] existingComponents = gobj.GetComponents(typeof(DataComponentAccessor));
  	
	// check if components have been removed
	
	List<Type> gameObjectComponentTypes = new List<Type>();
	foreach(Component c in existingComponents)		
	{
		gameObjectComponentTypes.Add(c.GetType());
	}
	
	// Types are removed in a second pass for the same enumeration reason.
	List<Type> removedTypes = new List<Type>();
	
	foreach(KeyValuePair<Type, Dictionary<string, IComponentAttribute>> keyval in Attributes)
	{				
		if (!gameObjectComponentTypes.Contains(keyval.Key))
		{
			removedTypes.Add(keyval.Key);
		}
	}
	
 
	foreach(Type type in removedTypes)
	{
		GameFlow.LogWarning("\tRemoving component " + type.ToString() + " from ObjectInfo instance id=" + ObjectId.ToString());
		
		Attributes.Remove(type);		
	}
	

		

	// Updating the metadata is as simple as comparing two attribute keys: old and new.
	// In such scenarios, each attribute has its name, type, flag specifying whether it is editable, and finally its value.
	//
	// Adding a new component or attribute is as simple as observing that the new key does not exist in the old set.
	//
	// Here, we focus on adding newly added components and newly added attributes to the prefab for existing layer
	// objects referring to a prefab.
	
	 
	
	// Here, we will also leave it up to the usage context to decide how it wants to deal
	// with changes to attributes based on whether it is editable or not. In some places,
	// it's okay obviously to override existing values however in some places, even if
	// you set the new default MetaAttribute as a new value, you will eventually want
	// to save the old value if it wasn't intended for editing.  

	Dictionary<Type,Dictionary<string,IComponentAttribute>> newAttributes = 
		new Dictionary<Type,Dictionary<string,IComponentAttribute>>(); 
		 
	foreach(DataComponentAccessor currentComponent in existingComponents)		
	{ 
		Type currentType = currentComponent.GetType();							
		// check if component type doesn't exist in old.
		
		if (!Attributes.ContainsKey(currentType))
		{ 
			GameFlow.Log("\tAdding component " + currentType.ToString() + " to " + gobj.name);
			Attributes[currentType] = new Dictionary<string,IComponentAttribute>();
		}	
		
		foreach(KeyValuePair<string, IComponentAttribute> currentKeyValuePair in currentComponent.Attributes)
		{		 	 			
			// Does the attribute already exist in the old set?		
			if (Attributes[currentType].ContainsKey(currentKeyValuePair.Key))
			{ 
				// For an editable attribute that is already stored, only the flag is refreshed and
				// the saved value is kept.
				Attributes[currentType][currentKeyValuePair.Key].SetEditable(currentKeyValuePair.Value.IsEditable()); 
			}
			// Attribute is not found in the old set but is newly added to the new set
			else 
			{ 
				GameFlow.Log("\tAdding attribute " + currentKeyValuePair.Key + " to component " + currentType.ToString() +
					" on object instance id=" + ObjectId.ToString()); 
				Attributes[currentType][currentKeyValuePair.Key] = (IComponentAttribute)currentKeyValuePair.Value.Clone();
				Attributes[currentType][currentKeyValuePair.Key].SetEditable(currentKeyValuePair.Value.IsEditable());
			}
			 
			// Make sure the value can be overridden before proceeding to compare.
		    if (!Attributes[currentType][currentKeyValuePair.Key].IsEditable())
		    {
		    	// If not, we make sure the value stays default value.
				Attributes[currentType][currentKeyValuePair.Key] = (IComponentAttribute)currentKeyValuePair.Value.Clone();
	            Attributes[currentType][currentKeyValuePair.Key].SetEditable(false);
		    }
		    
		    // The type always follows the component, even when the saved value is kept.
		    Attributes[currentType][currentKeyValuePair.Key].AttributeType = currentKeyValuePair.Value.AttributeType;
		        
		} // end foreach, for attributes.
		
		// Keys are gathered first because removing from a Dictionary while enumerating it throws
		// InvalidOperationException.
		List<string> removedKeys = new List<string>();
		
		// Search for removed attributes
		foreach(KeyValuePair<string, IComponentAttribute> keyval in Attributes[currentType])
		{
			if (!currentComponent.Attributes.ContainsKey(keyval.Key))
			{ 
				removedKeys.Add(keyval.Key);
			}
		}
		
		// Remove attributes that are no longer being used and already saved to existing prefab layer objects
		foreach(string key in removedKeys)
		{
			GameFlow.Log("\tRemoving " + key + " from " + gobj.name);
			Attributes[currentType].Remove(key);
		}
		
	} // end foreach, for components.
  } // End SmartUpdateComponentAndAttributes
  
  /// <summary>
  /// Adds one component per stored type and writes the stored values into it.
  /// </summary>
  public void CopyComponentsToObject(ref GameObject gobj) 
  {
    foreach(KeyValuePair<Type,Dictionary<string,IComponentAttribute>> kvpInfo in Attributes)
	{
		gobj.AddComponent(kvpInfo.Key);	 
		
		// GetComponent returns the first component of that type, so values may land on one that
		// was already on the object.
		DataComponentAccessor data = (DataComponentAccessor)gobj.GetComponent(kvpInfo.Key);
		if (data != null)
		{
			foreach(KeyValuePair<string, IComponentAttribute> attributePair in kvpInfo.Value)
			{
				// Each attribute fails on its own, so one bad key does not stop the rest from
				// being copied.
				try
				{ 
					// Sets the attribute on the component that was created 
					// Might not have found the attribute 
			    	data.SetMQAttribute(attributePair.Key, Attributes[kvpInfo.Key][attributePair.Key].Data);
				}
				catch(Exception exc)
				{
					Debug.LogWarning(exc.Message);
					Debug.LogWarning("SetAttribute Failed for component:" + data.GetType().ToString() + 
					  " Attribute:" + attributePair.Key +
					  ". Resave This Level to update the Attributes");
				}
			}
		}
	}
  }
  
  /// <summary>
  /// Applies the MetaAttributes into GameObject Components.
  /// It is assumed that the source of truth (or dataset) that
  /// MetaAttribute holds is guaranteed to be always up-to-date.
  /// Hence the component is the secondary interface for the dataset.
  /// </summary>
  /// <param name='gobj'>
  /// The GameObject to apply.
  /// </param>
  public void ApplyAttributesToObject(ref GameObject gobj)
  {
  	// First apply the attributes to the existing components on the object
  	
    Component[] componentsInstances = gobj.GetComponents(typeof(DataComponentAccessor));
    
    List<Component> componentsList = new List<Component>();
    
    bool spawnerComponentFound = false;
	    foreach(Component comp in componentsInstances) 
	    {
	    	componentsList.Add(comp);
			if (comp.GetType() == typeof(BaseSpawnerController))
			{
				spawnerComponentFound = true;
			}
	    }
	    
	   
	    
	    // Missing components are created only when a component of exactly type
	    // BaseSpawnerController is present. Subclasses of it do not count.
	    if (spawnerComponentFound)
	    {
		    // Add new components to the component list. This is used when adding
		    // a new component to a prefab and applying the prefab to existing
		    // objects in the scene.
		    foreach(Type componentType in Attributes.Keys)
		    {    		
		    	// See if the component type is in the component list already    		
		    	bool typeFound = false;
		    	foreach(Component c in componentsList)
		    	{
		    		if (c.GetType() == componentType)
		    		{
		    			typeFound = true;
		    			break;
		    		}
		    	}
		    	
		    	// If the type wasn't found in the components list, add the component
		    	// to the list
		    	if (!typeFound)
		    	{
		    		// Create the component
		    		// Add it to the components list
		    		Component NewlyAddedComponent = gobj.AddComponent(componentType.ToString());
		    		componentsList.Add(NewlyAddedComponent);
		    	}
		    }
	    }
    
    

    foreach(DataComponentAccessor component in componentsList)
    {   
		Type type = component.GetType(); 
		// Does component type exist in MetaAttributes set?
		// If not , update the MetaAttribute dataset with new component type and attributes.
	    if (Attributes.ContainsKey(type))
	    {	
	    	Dictionary<string,IComponentAttribute> componentAttributes = component.Attributes;
	    	
	      	foreach (KeyValuePair<string, IComponentAttribute> attr in component.Attributes)
	      	{
	      		// Does the attribute exist? Check if not. 
		        if (Attributes[type].ContainsKey(attr.Key))
		        {
		        	component.SetMQAttribute(attr.Key, Attributes[type][attr.Key].Data);
		        }
		        else 
		        { //if not, just add new attribute
		        	// Stored attributes that the component no longer has are left in place here,
		        	// unlike in SmartUpdateComponentsAndAttributes.
		        	Attributes[type][attr.Key] = componentAttributes[attr.Key];
		        } 
	      	}
	    }
	    else 
	    { // Register new component type and get all the attributes.
	        Attributes[type] = component.Attributes;
	    }  
        
    } // end foreach
    
    // The receivers are notified only in play mode, and a missing receiver is not an error.
    if (Application.isPlaying)
    {
    	gobj.SendMessage("OnMQAttributesApplied", SendMessageOptions.DontRequireReceiver);
    }
  } // End ApplyAttributesToObject  
        
  public virtual void OnUpdateAttributes()  
  {    	   
  
  }  
         
  public void Dispose()
  {
      Dispose(true);
      GC.SuppressFinalize(this);
  }
  
  /// <summary>
  /// Only the prefab reference is dropped. After disposal PositionInGrid falls back to the raw
  /// position and logs an error. Repeated calls do nothing.
  /// </summary>
  private void Dispose(bool disposing)
  {
      if (!this._disposed)
      {
          if (disposing)
          {
              this._prefab = null;
          }
          
          this._disposed = true;
      }
  }
 
  ~ObjectInfo()
  {
      Dispose(false);
  }   
     
} // End ObjectInfo Class  

/*
 * Links each savable room under this object to the room of the same name in a separately placed
 * geometry object, which is found by name when the house wakes. Awake throws if the name is unset
 * or no scene object has it, so a house cannot start without its geometry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class House : MonoBehaviour
{
    public string LevelGeometryPrefabName = null;
    public GameObject LevelGeometryPrefab = null;
    
    public void Awake()
    {
        if (string.IsNullOrEmpty(LevelGeometryPrefabName))
        {
            throw new NullReferenceException("LevelGeometryPrefabName field must be set to initialize house.");
        }

        // GameObject.Find searches only active objects in the scene, by name.
        LevelGeometryPrefab = GameObject.Find(LevelGeometryPrefabName);
        if (!LevelGeometryPrefab)
        {
            throw new NullReferenceException(String.Format("Couldn't find Level Geometry Prefab {0}", LevelGeometryPrefabName));
        }

        HousingSavableRoom[] savableRooms = gameObject.GetComponentsInChildren<HousingSavableRoom>();
        HousingRoom[] geometryRooms = LevelGeometryPrefab.GetComponentsInChildren<HousingRoom>();

        // Transforms the geometry prefab array into a dictionary. The dictionary
        // key is the name associated with the room.
        Dictionary<string, HousingRoom> geometryDictionary = new Dictionary<string, HousingRoom>();
        foreach (HousingRoom geometryRoom in geometryRooms)
        {
            // Dictionary.Add throws on a duplicate key, so room names inside the geometry object
            // must be unique.
            geometryDictionary.Add(geometryRoom.gameObject.name, geometryRoom);
        }

        // Links rooms from the geometry prefab to rooms from the savable prefab.
        foreach (HousingSavableRoom savableRoom in savableRooms)
        {
            if (!geometryDictionary.ContainsKey(savableRoom.gameObject.name))
            {
                Debug.LogError(String.Format("Couldn't find a room named {0} in the geometry prefab ({1}), make sure the room names are the same.", 
                    savableRoom.gameObject.name, LevelGeometryPrefabName));

                // The break ends the whole loop, so savable rooms after the first unmatched one
                // stay unlinked.
                break;
            }

            savableRoom.GeometryRoom = geometryDictionary[savableRoom.gameObject.name];
        }
    }
}

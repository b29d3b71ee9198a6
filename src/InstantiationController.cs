/*
 * Deactivates the scene objects whose ids were not chosen by incoming init data. Once the player
 * exists it gathers the objects for ObjectIds and AssociateIds; OnInitData then hands in the
 * selected ids, and the next Update deactivates every gathered object left out of them.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GameObjects/Misc/InstantiationController")]
public class InstantiationController : DataComponentAccessor
{
  [MQ]
  public int[] ObjectIds;

  [MQ]
  public int[] AssociateIds;

  [MQ]
  public int Keep = 1;

  private List<string> _selectedObjectIds;

  private Dictionary<string, GameObject> managedObjects = new Dictionary<string, GameObject>();

  private bool _initialized;

  private void Start()
  {
    GameFlow.PlayerInstantiated += new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);
  }

  private void OnApplicationQuit()
  {
    GameFlow.PlayerInstantiated -= new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);
  }

  private void PlayerInstantiated(bool isIntantiated)
  {
    if (isIntantiated)
    {
      // Unsubscribes on the first true notification so collection runs once; removing with a new
      // delegate works because delegates compare by target and method.
      GameFlow.PlayerInstantiated -= new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);
      _initialized = true;      

      //Collect all GameObjects
      List<int> totalIds = new List<int>();
      totalIds.AddRange(ObjectIds);
      totalIds.AddRange(AssociateIds);

      foreach (int id in totalIds)
      {
        GameObject gameObj = GameFlow.GetSceneObject(id.ToString());
        if (gameObj != null)
        {
          // Add throws if an id appears twice across both arrays.
          managedObjects.Add(id.ToString(), gameObj);
        }
      }
    }
  }

  public void OnInitData(List<string> args)
  {
    _selectedObjectIds = args;
  }

  private void Update()
  {
    if (_initialized && _selectedObjectIds != null)
    {
      foreach (string id in managedObjects.Keys)
      {
        if (!_selectedObjectIds.Contains(id))
        {
          //Deactivate objects that were not selected
          managedObjects[id].SetActiveRecursively(false);
        }
      }
      // Clearing the selection makes each OnInitData apply once; a selection arriving before the
      // player exists is held until collection is done.
      _selectedObjectIds = null;
    }
  }


}

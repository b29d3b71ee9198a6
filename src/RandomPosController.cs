/*
 * Moves this object to one of the preset RandomizedPositions when a SelectPosition sync event
 * names its index.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Misc/RandomPosController")]
public class RandomPosController : DataComponentAccessor
{
  [MQ]
  public Vector3[] RandomizedPositions;
 
  private void Start()
  {
   
  }

  private void OnApplicationQuit()
  {

  }

  private void Update()
  {

  }

  private void OnSyncEvent(SyncEvent se)
  {
    if (se.Type == SyncEvent.EventType.SelectPosition)
    {
      SelectPosition_SyncEvent se2 = new SelectPosition_SyncEvent(se);
      // An index at or past the end logs the object, array length and index, and leaves the
      // position as it is.
      if (se2.Index < RandomizedPositions.Length)
      {
        transform.position = RandomizedPositions[se2.Index];
      }
      else
      {
        Debug.LogError(string.Format("gameObject={0} length={1} index={2}", gameObject, RandomizedPositions.Length, se2.Index));
      }
    }
  }

}

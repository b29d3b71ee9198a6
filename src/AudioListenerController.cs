/*
 * Each frame moves the AudioListener to its parent's world position, shifted by ZOffset along
 * world z. It needs a parent, and it destroys its object on application quit.
 */
using UnityEngine;

[AddComponentMenu("Audio/AudioListenerController")]
[RequireComponent(typeof(AudioListener))]
public class AudioListenerController : MonoBehaviour {

    public float ZOffset = 13f;
    private Vector3 audioListenerPosition;
	
	// Update is called once per frame
	public void Update () {
        audioListenerPosition = gameObject.transform.parent.transform.position;
        audioListenerPosition.z = gameObject.transform.parent.transform.position.z + ZOffset;

        gameObject.transform.position = audioListenerPosition;
	}

    private void OnApplicationQuit()
    {
        Destroy(gameObject);
    }
}

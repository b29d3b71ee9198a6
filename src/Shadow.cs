/*
 * Sizes a projector shadow under the parent by casting a ray straight down, shrinking the
 * projection as the ground gets farther away.
 */
using UnityEngine;

public class Shadow : MonoBehaviour {
	private Projector _projector;
	private float _lastY ;
	private Transform _slaveTrf;
	private float _projectorOffset;
	public float minimumRadius = 0.001f;
	public float maximumRadius = 0.7f;
	public float maximumHeight = 4.0f;
	
	void Start () {
		_projector = GetComponent<Projector>();
		_lastY = transform.parent.position.y;
		_slaveTrf = transform.parent.transform;
		_projectorOffset = _projector.transform.position.y - _slaveTrf.position.y;
	}
	
	// Update is called once per frame
	void Update () {
		// Only a change in the parent's height triggers a new cast; horizontal movement at a
		// constant height keeps the previous shadow.
		if(transform.parent.position.y == _lastY)
			return;
		
		_lastY = transform.parent.position.y;
		
		RaycastHit hit;
		int layer = 
                (1 << 0) |
            	(1 << 11) |
            	(1 << 17) |
            	(1 << 18);
		if(Physics.Raycast(new Ray(_slaveTrf.position, Vector3.down), out hit, maximumHeight, layer))
		{
			_projector.farClipPlane = hit.distance + _projectorOffset + 1.0f;
			// A hit at distance 2 with the default radii and maximumHeight 4 gives 0.001 + 0.699 *
			// 0.5 = 0.3505.
			_projector.orthographicSize = minimumRadius + (maximumRadius-minimumRadius) * (1-Mathf.Clamp(hit.distance/maximumHeight, 0, 1));
		}
		else
		{
			_projector.farClipPlane = 0.0f;
			_projector.orthographicSize = minimumRadius;
		}
	}
}

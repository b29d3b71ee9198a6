/*
 * Flies this object with the movement axes in x and y and two buttons in z, at MoveSpeed units per
 * second; Hotkey2 and Hotkey3 raise or lower MoveSpeed by 10 per second while held.
 */
using UnityEngine;

public class FreeCam : MonoBehaviour
{
    public float MoveSpeed = 2;

    void Update()
    {
        if (Input.GetButton("Hotkey2"))
            MoveSpeed += 10 * Time.deltaTime;
        
        else if (Input.GetButton("Hotkey3"))
            MoveSpeed -= 10 * Time.deltaTime;
        
        var xform = GetDPad();
        xform = xform * MoveSpeed * Time.deltaTime;

        transform.position = new Vector3(transform.position.x + xform.x, transform.position.y + xform.y, transform.position.z + xform.z);
    }

    public Vector3 GetDPad()
    {
        float x = Input.GetAxisRaw("Horizontal");
        float y = Input.GetAxisRaw("Vertical");
        float z = 0;

        // Readings below 0.3 count as zero and the rest snap to ±1, so a diagonal moves about 1.41
        // times as fast.
        if (Mathf.Abs(x) < .3f)
            x = 0;

        else
            x = Mathf.Sign(x);

        if (Mathf.Abs(y) < .3f)
            y = 0;
        else
            y = Mathf.Sign(y);

        if (Input.GetButton("PrevSpawnPoint"))
            z = 1;
        else if (Input.GetButton("NextSpawnPoint"))
            z = -1;

        return new Vector3(x, y, z);
    }
};

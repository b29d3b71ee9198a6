/*
 * Saves a PNG screenshot whose file name carries the local time to the second.
 */
using System;
using UnityEngine;

public class CaptureScreenShot : MonoBehaviour
{
    static public void CaptureThisScreen()
    {
        Application.CaptureScreenshot("/tmp/mq-screenshot-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
    }
}

/*
 * Sets master server connection values and caps rendering at 60 fps.
 */
using UnityEngine;

public class Device 
{
    public static void Init()
    {
		MasterServer.ipAddress = "127.0.0.1";
		MasterServer.port = 666;
		Application.targetFrameRate = 60;
    }
}

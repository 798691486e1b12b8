/*
 * Apart from storing alertBody and fireDate, every member is empty, and CancelNotificationWithKey
 * always returns true.
 */
using UnityEngine;
using System;

public class UINotification {

	public UINotification (string key)
	{
	}

	public string alertBody {
		get;
		set;
	}

	public System.DateTime fireDate {
		get;
		set;
	}

	public void Schedule ()
	{
	}

	public void Update ()
	{
	}
	public void Cancel ()
	{
	}

	public static void RegisterForNotifications(){
	
	}

    public static bool CancelNotificationWithKey(string key)
    {
        return true;
    }


}

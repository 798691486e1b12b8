/*
 * Shows how many keys a chest grants. Once touch is enabled, it records one touch-up in a public
 * flag that other code can read.
 */
using Game.Model;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game.Style;
using DG.Tweening;

public class ChestKeyTutorialContentView : MonoBehaviour
{
    public Text keyCountText;

    [HideInInspector]
    public bool tapped;

    private bool touchEnabled;

    public void EnableTouch()
    {
        touchEnabled = true;
    }

    private void OnGUI()
    {
        if (!touchEnabled) return;

        if (Utils.GetTouchUp())
        {
            touchEnabled = false;
            tapped = true;
        }
    }

    public void PresentKeyChestInfo(int keyCount)
    {
        // The count gets a leading plus sign, so 3 becomes +3.
        keyCountText.text = String.Format("+{0}",keyCount);
    }
}

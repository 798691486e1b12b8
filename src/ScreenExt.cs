/*
 * Thin wrapper returning Unity's Screen.safeArea in pixels, shared by the safe-area helpers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ---------------------------------
// Screen extension for SafeArea
// ---------------------------------
public class ScreenExt
{
    public static Rect getSafeArea()
    {
        return Screen.safeArea;
    }
}

/*
 * Draws a frame time and fps readout in the top-left corner, smoothed over recent frames.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    Color textColor = new Color(1.0f, 0.95f, 0.0f, 1.0f);

    void Update()
    {
        // Moves the average 10% toward each new frame time, e.g. 0.020 with a 0.030 frame becomes
        // 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();
        // Integer math makes this 2% of screen height, e.g. 2160/100 = 21 pixels at 1080.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = textColor;

        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;

        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}

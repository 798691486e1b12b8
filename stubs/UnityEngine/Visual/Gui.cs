// Stand-in for the engine's immediate-mode drawing (GUI, GUIStyle, Gizmos) and screen capture: nothing is drawn; a capture writes an empty file.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class ScreenCapture
    {
        // As on a device, a relative name is a file in the persistent data folder; nothing is drawn, so it is empty.
        public static void CaptureScreenshot(string filename)
        {
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, filename), new byte[0]);
        }
    }
}

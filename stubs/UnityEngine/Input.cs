// Stand-in for the engine's input and screen-to-world helpers (Input, Touch, KeyCode, Camera, Physics2D, Collider2D, RectTransformUtility).

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        A = 97,
        D = 100,
        E = 101,
        RightArrow = 275,
        LeftArrow = 276,
        RightControl = 305,
        LeftControl = 306,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
    }

    /// <summary>What the host feeds through Engine.SetKey/SetMouse; Down/Up compare a frame with the one before.</summary>
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchPressureSupported => false;
        public static int touchCount => Engine.touches.Length;
        public static Vector3 mousePosition => Engine.mousePosition;

        public static Touch GetTouch(int index) => Engine.touches[index];
        public static bool GetKey(KeyCode key) => Engine.KeyHeld(key);
        public static bool GetKeyDown(KeyCode key) => Engine.KeyDown(key);
        public static bool GetKeyUp(KeyCode key) => Engine.KeyUp(key);
        public static bool GetMouseButton(int button) => Engine.MouseHeld(button);
        public static bool GetMouseButtonDown(int button) => Engine.MouseDown(button);
        public static bool GetMouseButtonUp(int button) => Engine.MouseUp(button);
    }

    /// <summary>An orthographic camera over the whole screen.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>The first enabled live camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindObjects(typeof(Camera)))
                    if (o is Camera c && c.enabled && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        /// <summary>The camera rendering right now: none, nothing renders.</summary>
        public static Camera current => null;

        /// <summary>Screen pixels to world: the view spans 2 * orthographicSize in height around the camera; z is the distance in front of it.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = orthographicSize, halfW = halfH * pixelWidth / pixelHeight;
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * halfW, (position.y / pixelHeight * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    /// <summary>A box collider: size and offset in the object's local units.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        internal bool Contains(Vector2 point)
        {
            Vector3 local = transform.InverseTransformPoint(point) - (Vector3)offset;
            return System.Math.Abs(local.x) <= size.x / 2f && System.Math.Abs(local.y) <= size.y / 2f;
        }
    }

    public static class Physics2D
    {
        /// <summary>The first enabled live collider, on a layer in the mask, whose box holds the point.</summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1)
        {
            foreach (Object o in Engine.FindObjects(typeof(Collider2D)))
                if (o is Collider2D c && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Contains(point))
                    return c;
            return null;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether the screen point, taken to world through the camera (or as world when there is none), falls in the rect.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            Vector3 local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(local);
        }

        /// <summary>The box around the rects of child and everything under it, in root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            bool any = false;
            foreach (GameObject go in Engine.Subtree(child.gameObject))
            {
                if (!(go.transform is RectTransform rt))
                    continue;
                Rect r = rt.rect;
                foreach (Vector2 corner in new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMin), new Vector2(r.xMax, r.yMax) })
                {
                    Vector3 p = root.InverseTransformPoint(rt.TransformPoint(corner));
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                    any = true;
                }
            }
            return any ? new Bounds((min + max) / 2f, max - min) : new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}

/*
 * Converts screen rectangles into world-space Rects for a camera: the device safe area from
 * ScreenExt, or the full screen. Both methods map the bottom-left and top-right screen corners
 * through ScreenToWorldPoint and take their difference as width and height.
 */
using UnityEngine;

// ---------------------------
// Camera extension for SafeArea
// ---------------------------
public static class CameraExtensionSafeArea
{
    // Safe area of camera. not use ScaleMode.ScaleWithScreenSize
    public static Rect getSafeArea(this Camera camera)
    {
        // A missing or destroyed camera yields Rect.zero instead of throwing.
        if (!camera) return Rect.zero;

        Rect area= new Rect();
        Rect screenSafeArea= ScreenExt.getSafeArea();

        Vector3 start= camera.ScreenToWorldPoint( screenSafeArea.position );
        Vector3 end = camera.ScreenToWorldPoint( screenSafeArea.position + screenSafeArea.size );

        area.x = start.x;
        area.y = start.y;
        area.width  = end.x - start.x;
        area.height = end.y - start.y;

        return area;
    }

    public static Rect getFullScreenArea(this Camera camera)
    {
        if (!camera) return Rect.zero;

        Rect area= new Rect();

        Vector3 start = camera.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Vector3 end   = camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));

        area.x = start.x;
        area.y = start.y;
        area.width  = end.x - start.x;
        area.height = end.y - start.y;

        return area;
    }
}

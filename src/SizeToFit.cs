/*
 * Scales this sprite on Awake to span the main camera's orthographic view, optionally swapping
 * axes for a rotated sprite and keeping proportions.
 */
using UnityEngine;
 
[RequireComponent(typeof(SpriteRenderer))]
public class SizeToFit : MonoBehaviour
{
    public bool IsRotated;
    public bool KeepAspectRatio;

    void Awake()
    {
        Camera cam = Camera.main;
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        
        float width = renderer.sprite.bounds.size.x;
        float height = renderer.sprite.bounds.size.y;
        
        var cameraSize = GetCameraSize(cam);
        
        if (IsRotated)
        {
            cameraSize = new Vector2(cameraSize.y, cameraSize.x);
        }
        
        Vector3 scale = new Vector3(cameraSize.x / width, cameraSize.y / height, 1);

        if (KeepAspectRatio)
        {
            // The larger factor is used on both axes, so the sprite covers the view and overflows
            // on the other axis.
            float max = Mathf.Max(scale.x, scale.y);
            scale = new Vector3(max, max, 1);
        }

        transform.localScale = scale;
    }
    
    private Vector2 GetCameraSize(Camera camera)
    {
        float height = camera.orthographicSize;
        float width = height * 2;
        // Example: orthographic size 5 on 1920 x 1080 gives a view 10 high and 17.78 wide,
        // returned as x.
        float ratio = width * Screen.width / Screen.height;

        return new Vector2(ratio, width);
    }
}

/*
 * Runs a full-screen flash through an image effect. The material's flash colour fades from black
 * to white, holds white briefly, then fades back. PlayTransition enables the component, and
 * OnRenderImage moves through the phases each frame with one shared elapsed counter, then disables
 * itself when idle.
 */
using System.Collections;
using UnityEngine;

public class TransitionEffects : MonoBehaviour
{
    public Material screenFlash;
    Color startColor = new Color(0f, 0f, 0f);
    Color endColor = new Color(1f,1f,1f);
    float elapsed = 0f;//used to count intervals
    float animDuration = .25f;
    float pauseDuration = .1f;
    float lerp;//used to determine the course of color change
    bool doAnimation1 = false;
    bool doPause1 = false;
    bool doAnimation2 = false;

    public IEnumerator PlayTransition()//set bool to true, turn on OnRenderImage, OnRenderImage takes care of the rest
    {
        doAnimation1 = true;
        enabled = true;
        // Waits only for the first fade, so the pause and the fade back finish in later frames
        // after the coroutine ends.
        yield return new WaitForSeconds(animDuration);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        bool end = false;
        if (doAnimation1)
        {
            elapsed += Time.deltaTime;
            // Clamped because elapsed overshoots on the last frame: 0.26 / 0.25 would give a value
            // above 1.
            lerp = Mathf.Clamp((elapsed / animDuration), 0.0f, 1.0f);
            screenFlash.SetColor("_FlashColor", Color.Lerp(startColor, endColor, lerp));

            if (elapsed >= animDuration)
            {
                // Resetting elapsed at each phase change lets the next phase count from zero.
                elapsed = 0f;
                doAnimation1 = false;
                doPause1 = true;
                doAnimation2 = false;
            }
        }
        else if (doPause1)
        {
            screenFlash.SetColor("_FlashColor", endColor);
            elapsed += Time.deltaTime;
            if (elapsed >= pauseDuration)
            {
                elapsed = 0f;
                doAnimation1 = false;
                doPause1 = false;
                doAnimation2 = true;
            }
        }
        else if (doAnimation2)
        {
            elapsed += Time.deltaTime;
            lerp = Mathf.Clamp((elapsed / animDuration), 0.0f, 1.0f);
            screenFlash.SetColor("_FlashColor", Color.Lerp(endColor, startColor, lerp));

            if (elapsed >= animDuration)
            {
                elapsed = 0f;
                doAnimation1 = false;
                doPause1 = false;
                doAnimation2 = false;
            }
        }
        else
        {
            // With no phase active, the colour is set to black. The blit still runs this frame
            // before the component disables itself.
            screenFlash.SetColor("_FlashColor", startColor);
            end = true;
        }
        Graphics.Blit(src, dst, screenFlash);
        if (end)
        {
            enabled = false;//stops rendering when animation is over
        }
    }
}

/*
 * Static effect helpers: a short snow burst attached to a transform, a camera shake, and a screen
 * flash wrapped around a caller's coroutine.
 */
using UnityEngine;
using System.Collections;
using Magic;
using DG.Tweening;

public class FXUtils
{
    public static ParticleSystem ShowSnowParticles(Transform parent, int low, int high)
    {
        ParticleSystem snowGameObject = GameManager.GetContent.GetItem<ParticleSystem>("SnowSystem");
        snowGameObject.gameObject.transform.SetParent(parent);
        snowGameObject.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        snowGameObject.gameObject.transform.localPosition = new Vector3(0f, 2f, 0f);
        // Random.Range with ints excludes high, so low 5 and high 10 emit 5 to 9 particles; the
        // system is destroyed 2 seconds later.
        snowGameObject.Emit(Random.Range(low, high));
        UnityEngine.Object.Destroy(snowGameObject.gameObject, 2);
        return snowGameObject;
    }

    private static Sequence cameraShakeSequence = null;
    public static void CameraShake(float intensity = 0.4f)
    {
        Camera camera = Camera.main;

        // Kill the sequence and recreate
        if(cameraShakeSequence != null)
            cameraShakeSequence.Kill(true);

        Vector3 initialPosition = camera.transform.localPosition;
        cameraShakeSequence = DOTween.Sequence()
            .Append(camera.DOShakePosition(.2f, intensity, 50, 45f, true))
            .AppendCallback(() =>
            {
                camera.transform.localPosition = initialPosition;
            });
    }

    public static Coroutine DoScreenFlash(ScreenFlash screenFlash, IEnumerator routine)
    {
        return screenFlash.StartCoroutine(DOScreenFlashRoutine(screenFlash, routine));
    }

    public static IEnumerator DOScreenFlashRoutine(ScreenFlash screenFlash, IEnumerator routine)
    {
        screenFlash.enabled = true;
        screenFlash.effectEnabled = true;
        screenFlash.blitColor = Color.white;

        // The flash stays enabled until the caller's routine finishes, and then both flags are
        // switched off.
        yield return screenFlash.StartCoroutine(routine);

        screenFlash.effectEnabled = false;
        screenFlash.enabled = false;
    }
}

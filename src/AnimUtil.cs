/*
 * Coroutine helpers and DOTween sequence builders for the game's small animations. The coroutine
 * helpers run an Action<float> each frame with an eased 0..1 value from Animate or
 * AnimatePingPong, and a MonoBehaviour must drive them with StartCoroutine. The Sequence builders
 * set an object's starting state at once and return a DOTween Sequence, which plays under
 * DOTween's usual autoplay. ProjectileAnimation combines the two: a coroutine that waits on
 * sequences tagged with the projectile as their id.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class AnimUtil
{
    /// <summary>
    /// Maps linear progress in 0..1 to eased progress; a null timing falls back to Easings.Linear.
    /// </summary>
    public delegate float TimingFunction (float time);

    /// <summary>
    /// Calls anim at least once, and its last call always gets timing(1) because the ratio is
    /// clamped. Example: dur 0.5 with 0.2 s frames gives ratios 0.4, 0.8, then 1.0 (elapsed 0.6),
    /// after which the loop breaks without yielding again.
    /// </summary>
    public static IEnumerator Animate (float dur, TimingFunction timing, Action<float> anim)
    {
        float elapsed = 0;
        TimingFunction fp = timing ?? Easings.Linear;
        while (true) {
            // Time.deltaTime is scaled time, so a time scale of 0 stalls the animation.
            elapsed += Time.deltaTime;
            float lerp = Mathf.Clamp (elapsed / dur, 0, 1);
            anim (fp (lerp));
            if (elapsed >= dur)
                break;
            yield return null;
        }
    }

    /// <summary>
    /// Never ends on its own: the value goes 0→1→0 every 2·dur seconds until the coroutine is
    /// stopped.
    /// </summary>
    public static IEnumerator AnimatePingPong (float dur, TimingFunction timing, Action<float> anim)
    {           
        float elapsed = 0;
        TimingFunction fp = timing ?? Easings.Linear;
        while (true) {
            elapsed += Time.deltaTime;
            float lerp = Mathf.PingPong (elapsed / dur, 1);
            anim (fp (lerp));
            yield return null;
        }
    }

    /// <summary>
    /// Not an iterator itself, so the start scale is read when this is called, not when the
    /// coroutine starts; the same holds for Position, Alpha, Color and ColorGUI.
    /// </summary>
    public static IEnumerator Scale (GameObject obj, Vector3 to, float dur, TimingFunction timing)
    {
        Vector3 from = obj.transform.localScale;
        return Animate (dur, timing, (float val) => {
            obj.transform.localScale = Vector3.Lerp (from, to, val);
        });
    }

    public static IEnumerator Position (GameObject obj, Vector3 to, float dur, TimingFunction timing)
    {
        Vector3 from = obj.transform.position;
        return Animate (dur, timing, (float val) => {
            obj.transform.position = Vector3.Lerp (from, to, val);
        });
    }

    /// <summary>
    /// Keeps the current RGB and tweens only alpha, through Color.
    /// </summary>
    public static IEnumerator Alpha (SpriteRenderer obj, float to, float dur, TimingFunction timing)
    {
        Color a = obj.color;
        a.a = to;
        return Color (obj, a, dur, timing);
    }

    public static IEnumerator Color (SpriteRenderer obj, Color to, float dur, TimingFunction timing)
    {
        Color from = obj.color;
        return Animate (dur, timing, (float val) => {
            obj.color = UnityEngine.Color.Lerp (from, to, val);
        });
    }

    public static IEnumerator ColorGUI (Image obj, Color to, float dur, TimingFunction timing)
    {
        Color from = obj.color;
        return Animate (dur, timing, (float val) => {
            obj.color = UnityEngine.Color.Lerp (from, to, val);
        });
    }

    /// <summary>
    /// An iterator, so blurSize is set to from only on the first step; yielding the inner
    /// IEnumerator makes Unity run it as a nested coroutine before this one ends.
    /// </summary>
    public static IEnumerator BlurAnimation(BlurOptimized blur, float from, float to, float dur)
    {
      
        blur.blurSize = from;
        yield return Animate (dur, Easings.Linear, (float val) => {
            blur.blurSize = Mathf.Lerp (from, to, val);
        });
      
    }

    /// <summary>
    /// Needs a SpriteRenderer on the projectile; a ParticleSystem on its first child is optional.
    /// Both sequences take the projectile as their id, so the Kill call below ends a previous shot
    /// on the same projectile before this one starts.
    /// </summary>
    public static IEnumerator ProjectileAnimation(Transform projectile, Transform start, Transform end, Action OnImpact)
    {
        projectile.gameObject.SetActive(true);
        // The true argument completes the killed tweens, so a previous shot's OnComplete still
        // runs.
        DOTween.Kill(projectile,true);
        ParticleSystem ps = null;
        if (projectile.childCount > 0) {
            ps = projectile.GetChild(0).GetComponent<ParticleSystem>();
        }
        // Stopping and then playing after the move to the start restarts the particles.
        if (ps) {
            ps.Stop();
        }
        projectile.position = start.position;
        projectile.localScale = Vector3.one;
        SpriteRenderer sr = projectile.GetComponent<SpriteRenderer>();
        if (ps) {
            ps.Play();
        }
        // Starts transparent; col is then reused as the fade-in target with alpha 1.
        Color col = sr.color;
        col.a = 0;
        sr.color = col;
        col.a = 1;
        // 0.1 s fade in, then a 0.2 s InCubic move to the target joined by a full 360° spin.
        Sequence lastSequence =
        DOTween.Sequence().SetId(projectile).Append(sr.DOColor(col, 0.1f)).Append(projectile.DOMove(end.position, 0.2f).SetEase(Ease.InCubic))
            .Join(projectile.DOLocalRotate(Vector3.forward * 360, 0.2f, RotateMode.FastBeyond360));
        yield return lastSequence.WaitForCompletion();
        // Runs at the moment the projectile reaches the target, before the 1 s fade-out.
        if (OnImpact != null) {
            OnImpact();
        }
        col.a = 0;

        // Fade-out: over 1 s the alpha drops to 0 while the projectile grows to scale 7 and turns
        // 60°; on completion the particles stop.
        lastSequence = DOTween.Sequence().SetId(projectile).Append(sr.DOColor(col, 1f)).Join(projectile.DOScale(7f, 1f)).Join(projectile.DOLocalRotate(Vector3.forward * 60, 1f, RotateMode.FastBeyond360)).OnComplete(()=> {
                                                                                                                               col.a = 0;
                                                                                                                               sr.color = col;
                                                                                                                               if (ps) {
                                                                                                                                 ps.Stop();
                                                                                                                               }
            });
        yield return lastSequence.WaitForCompletion();
    }

    /// <summary>
    /// Each loop waits 1.2 s and then plays two punches (0.3 s, 0.6 s) with vibrato 0, so one cycle
    /// lasts 2.1 s; repeat -1 loops without end.
    /// </summary>
    public static Sequence Pulsate(Transform transform, float scaleUp, int repeat = -1)
    {
        Sequence s = DOTween.Sequence();
        Vector3 v = Vector3.one * scaleUp;
        s.AppendInterval(1.2f);
        s.Append(transform.DOPunchScale(v, 0.3f, 0, 1));
        s.Append(transform.DOPunchScale(v, 0.6f, 0, 1));
        s.SetLoops(repeat);
        return s;
    }

    /// <summary>
    /// Scales up to scaleUp and back to the x scale the transform had when this was built, so it
    /// assumes a uniform scale.
    /// </summary>
    public static Sequence Pulse(Transform transform, float scaleUp, float growTime, int repeat = -1)
    {
        Sequence s = DOTween.Sequence().Append(transform.DOScale(scaleUp, growTime).SetEase(Ease.InOutSine));
        s.Append(transform.DOScale(transform.localScale.x, growTime).SetEase(Ease.InOutSine));
        s.SetLoops(repeat);
        return s;
    }

    /// <summary>
    /// Adds -360° around the local z axis every dur seconds with linear easing, repeating forever.
    /// </summary>
    public static Sequence Rotate(Transform t, float dur = 1f)
    {
        Sequence s;
        Vector3 v = Vector3.forward * (-360);
        s = DOTween.Sequence().Append(t.DORotate(v, dur, RotateMode.LocalAxisAdd).SetEase(Ease.Linear)).SetLoops(-1);
        return s;
    }
    
    /// <summary>
    /// Extension overload that plays the ring in white.
    /// </summary>
    public static Sequence PlayRingAnimation (this SpriteRenderer r)
    {
        return PlayRingAnimation(r, UnityEngine.Color.white);
    }

    /// <summary>
    /// Shows the "ring_white" sprite growing from 0 to 1.5 over 0.5 s; the fade starts 0.15 s in
    /// and lasts 0.5 s, so the ring ends at 0.65 s. The final callback removes the sprite and sets
    /// the colour back to white.
    /// </summary>
    public static Sequence PlayRingAnimation (SpriteRenderer r, Color color)
    {
        Sequence s;
        Transform t = r.transform;
        t.localScale = Vector3.zero;
        r.color = color;
        r.sprite = GameManager.GetContent.GetSprite("ring_white");
        r.color = color;
        s = DOTween.Sequence().Append(t.DOScale(1.5f, 0.5f)).Join(DOTween.Sequence().AppendInterval(0.15f)
            .Append(r.DOFade(0, 0.5f))).AppendCallback(() => {
            r.sprite = null;
            r.color = UnityEngine.Color.white;
        }).SetEase(Ease.OutQuad);

        return s;
        
    }

    /// <summary>
    /// Needs at least four names; each frame shows for 0.0833 s, about 12 fps, and the sprites are
    /// looked up only when each frame is shown. The last step clears the sprite and calls cb. The
    /// sequence isn't returned, so callers can't kill or wait on it.
    /// </summary>
    public static void PlayGenericSpriteAnimation(string[] sprites, SpriteRenderer s, UnityEngine.Events.UnityAction cb = null)
    {
        ContentManager cm = GameManager.GetContent;
        DOTween.Sequence().AppendCallback(()=>{ s.sprite = cm.GetSprite(sprites[0]); }).AppendInterval(0.0833f)
              .AppendCallback(()=>{ s.sprite = cm.GetSprite(sprites[1]); }).AppendInterval(0.0833f)
              .AppendCallback(()=>{ s.sprite = cm.GetSprite(sprites[2]); }).AppendInterval(0.0833f)
              .AppendCallback(()=>{ s.sprite = cm.GetSprite(sprites[3]); }).AppendInterval(0.0833f)
              .AppendCallback(()=>{ s.sprite = null; if (cb != null) cb(); })
              .SetEase(Ease.Linear);
    }

    /// <summary>
    /// Saves the current scale, snaps to iniScale, grows to maxScale over 0.25 s, then bounces back
    /// to the saved scale over 0.2 s.
    /// </summary>
    public static Sequence PopIn(Transform transform, float iniScale, float maxScale)
    {
        Sequence s = DOTween.Sequence();
        Vector3 v = transform.localScale;
        transform.localScale = Vector3.one * iniScale;

        s.Append(transform.DOScale(maxScale, 0.25f));
        s.Append(transform.DOScale(v, 0.2f).SetEase(Ease.OutBounce));
        return s;

    }

    public static Sequence Shoot(Transform t, Vector3 to, float dur)
    {
        Sequence s = DOTween.Sequence().Append(t.DOMove(to, dur).SetEase(Ease.Linear));
        return s;
    }

    /// <summary>
    /// Creates a temporary sprite object that stays invisible for 0.45 s, turns white, moves
    /// linearly to the target, and is destroyed only by the final callback.
    /// </summary>
    public static Sequence ShootProjectile(Transform parent, Sprite s, Vector3 from, Vector3 to, float dur)
    {
        GameObject obj = new GameObject("Projectile");
        obj.transform.SetParent(parent);
        obj.transform.position = from;

        SpriteRenderer ammo = obj.AddComponent<SpriteRenderer>();
        ammo.sprite = s;
        ammo.sortingOrder = 210;
        ammo.sortingLayerName = "Stones";
        ammo.color = UnityEngine.Color.clear;

        Sequence se = DOTween.Sequence().AppendInterval(0.45f).
            AppendCallback(() => {
                ammo.color = UnityEngine.Color.white;
            }).
            Append(obj.transform.DOMove(to, dur).SetEase(Ease.Linear)).
              AppendCallback(() => {
                  UnityEngine.Object.Destroy(obj);
              });
        return se;
    }

    /// <summary>
    /// Moves the stone to from, makes it transparent and raises its sorting order to 1000 so it
    /// draws on top. After the delay it jumps back to its original position in one 1 s arc of
    /// height 10 while fading in over 0.2 s. The last step restores the saved sorting order.
    /// </summary>
    public static Sequence StoneThrowAnimation(BoardObject stone, Vector3 from, float delay = 1.5f)
    {
        Vector3 p = stone.transform.position;
        int old = stone.Renderer.sortingOrder;
        stone.Renderer.color = new Color(0, 0, 0, 0);
        stone.Renderer.sortingOrder = 1000;
        stone.transform.position = from;

        return DOTween.Sequence().AppendInterval(delay).Append(stone.transform.DOJump(p, 10, 1, 1).SetEase(Ease.Linear)).
            Join(stone.Renderer.DOColor(UnityEngine.Color.white, 0.2f).SetEase(Ease.Linear)).AppendCallback(() => {
                stone.Renderer.sortingOrder = old;
            });
    }

    /// <summary>
    /// Needs a CanvasGroup on the shield. It starts 150 units above from and transparent; after
    /// 0.25 s it fades in over 0.4 s and moves back to its original local position over 0.75 s
    /// while the scale tweens run.
    /// </summary>
    public static Sequence ShowImmunityAnimation (RectTransform shield, Vector3 from)
    {
        Vector3 p = shield.transform.localPosition;
        shield.transform.localPosition = from + Vector3.up * 150;
        CanvasGroup g = shield.GetComponent<CanvasGroup>();
        g.alpha = 0;
        return DOTween.Sequence().AppendInterval(0.25f).Append(shield.DOScale(2f, 1.0f)).
            Join(g.DOFade(1, 0.4f).SetEase(Ease.Linear)).
            Join(shield.DOLocalMove(p, 0.75f)).Join(shield.DOScale(1f, 0.75f));
    }

    /// <summary>
    /// Flight time grows with distance at 0.125 s per unit, so 8 units take 1 s. The item starts at
    /// scale 0, offset at random by up to 3 units sideways and 2 to 4 units below startPosition.
    /// </summary>
    public static Sequence FlyToPosition(Transform item, Vector2 startPosition, Vector2 destination, float endScale, float delay)
    {
        item.localScale = Vector3.zero;
        item.position = startPosition + new Vector2(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-4f, -2f));
        float dur = (destination - startPosition).magnitude * 0.125f;
        // The spin runs in its own sequence; only the scale-and-move sequence below is returned to
        // the caller.
        DOTween.Sequence().AppendInterval(delay).Append(item.DORotate(Vector3.forward * (-360), dur, RotateMode.FastBeyond360).SetEase(Ease.OutSine));
        return DOTween.Sequence().AppendInterval(delay).Append(item.DOScale(endScale, 0.4f))
            .Join(item.DOMove(destination, dur).SetEase(Ease.InBack));
    }
}

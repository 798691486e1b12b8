// Stand-in for DOTween's shortcut tweens (DG.Tweening ShortcutExtensions and the UI and sprite modules): each tweens the value it names on its target.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static float Lerp(float a, float b, float e) => a + (b - a) * e;
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float e) => a + (b - a) * e;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float e) => a + (b - a) * e;
        internal static Vector4 Lerp(Vector4 a, Vector4 b, float e) => new Vector4(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e), Lerp(a.z, b.z, e), Lerp(a.w, b.w, e));
        internal static Color Lerp(Color a, Color b, float e) => new Color(Lerp(a.r, b.r, e), Lerp(a.g, b.g, e), Lerp(a.b, b.b, e), Lerp(a.a, b.a, e));

        internal static Color Alpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

        // A punch swings about the start value, vibrato times, fading out to rest at the start.
        internal static float Punch(float e, int vibrato) => (1f - e) * (float)Math.Sin(e * Math.PI * (vibrato + 1));

        // A shake wanders about the start value and comes back to it at the end.
        internal static Vector3 Shake(float e, int vibrato, bool fadeOut)
        {
            float size = e >= 1f ? 0f : fadeOut ? 1f - e : 1f;
            return new Vector3((float)Math.Sin(e * vibrato * 7.3), (float)Math.Cos(e * vibrato * 4.1), 0f) * size;
        }

        internal static Tweener V3(object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> endFor)
            => Tweener.Make(target, duration, get, set, endFor, Lerp);

        /// <summary>
        /// Only LocalAxisAdd adds to the current angles, and Fast takes the shortest turn on each
        /// axis; WorldAxisAdd tweens straight to the given angles in this stub, while DOTween adds
        /// that rotation about the world axes.
        /// </summary>
        static Tweener Rotate(Transform t, float duration, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, RotateMode mode)
            => V3(t, duration, () => get().eulerAngles, v => set(Quaternion.Euler(v)), a =>
                mode == RotateMode.LocalAxisAdd ? a + end
                : mode == RotateMode.Fast ? a + new Vector3(Mathf.DeltaAngle(a.x, end.x), Mathf.DeltaAngle(a.y, end.y), Mathf.DeltaAngle(a.z, end.z))
                : end);

        /// <summary>
        /// Each hop here is a sine arch over a straight line from start to end, wrapped in a
        /// one-tween sequence, while DOTween builds the jump from eased up-and-down moves, so the
        /// height over time differs.
        /// </summary>
        internal static Sequence Jump(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, float power, int numJumps)
        {
            var jump = Tweener.Make(target, duration, get, set, a => end,
                (a, b, e) => Lerp(a, b, e) + Vector3.up * (power * Math.Abs((float)Math.Sin(e * Math.PI * numJumps)))).SetEase(Ease.Linear);
            Sequence s = DOTween.Sequence().Append(jump);
            s.target = target;
            return s;
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => V3(t, duration, () => t.localScale, v => t.localScale = v, a => endValue);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) => V3(t, duration, () => t.localScale, v => t.localScale = v, a => new Vector3(endValue, a.y, a.z));
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) => V3(t, duration, () => t.localScale, v => t.localScale = v, a => new Vector3(a.x, endValue, a.z));

        /// <summary>
        /// snapping is ignored in this stub, here and in the other shortcuts that take it, while
        /// DOTween rounds the values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => V3(t, duration, () => t.position, v => t.position = v, a => endValue);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
            => V3(t, duration, () => t.position, v => t.position = v, a => new Vector3(a.x, endValue, a.z));

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => V3(t, duration, () => t.localPosition, v => t.localPosition = v, a => endValue);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
            => V3(t, duration, () => t.localPosition, v => t.localPosition = v, a => new Vector3(a.x, endValue, a.z));

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(t, duration, () => t.rotation, q => t.rotation = q, endValue, mode);

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(t, duration, () => t.localRotation, q => t.localRotation = q, endValue, mode);

        /// <summary>
        /// elasticity is ignored in this stub, here and in DOPunchPosition, DOPunchRotation and
        /// DOPunchAnchorPos, while in DOTween it sets how far the swing goes back past the start
        /// value.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Tweener.Make(t, duration, () => t.localScale, v => t.localScale = v, a => punch, (a, p, e) => a + p * Punch(e, vibrato));

        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Tweener.Make(t, duration, () => t.localPosition, v => t.localPosition = v, a => punch, (a, p, e) => a + p * Punch(e, vibrato));

        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Tweener.Make(t, duration, () => t.localRotation.eulerAngles, v => t.localRotation = Quaternion.Euler(v), a => punch, (a, p, e) => a + p * Punch(e, vibrato));

        /// <summary>
        /// randomness is ignored in this stub, here and in the other shakes: the path is a fixed
        /// sine and cosine, the same on every call, while DOTween shakes in random directions.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => Tweener.Make(t, duration, () => t.localPosition, v => t.localPosition = v, a => a, (a, b, e) => a + Shake(e, vibrato, fadeOut) * strength);

        public static Tweener DOShakePosition(this Camera camera, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => camera.transform.DOShakePosition(duration, strength, vibrato, randomness, false, fadeOut);

        /// <summary>
        /// Shake keeps z at zero, so this stub shakes only the x and y scale, while DOTween's
        /// DOShakeScale shakes all three axes.
        /// </summary>
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Tweener.Make(t, duration, () => t.localScale, v => t.localScale = v, a => a, (a, b, e) => a + Shake(e, vibrato, fadeOut) * strength);

        public static Sequence DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
            => Jump(t, duration, () => t.position, v => t.position = v, endValue, jumpPower, numJumps);

        public static Sequence DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
            => Jump(t, duration, () => t.localPosition, v => t.localPosition = v, endValue, jumpPower, numJumps);

        public static Tweener DOOrthoSize(this Camera camera, float endValue, float duration)
            => Tweener.Make(camera, duration, () => camera.orthographicSize, v => camera.orthographicSize = v, a => endValue, Lerp);

        public static Tweener DOFade(this Material m, float endValue, float duration)
            => Tweener.Make(m, duration, () => m.color, c => m.color = c, a => Alpha(a, endValue), Lerp);

        public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
        {
            int id = Shader.PropertyToID(property);
            return Tweener.Make(m, duration, () => m.GetFloat(id), v => m.SetFloat(id, v), a => endValue, Lerp);
        }

        public static Tweener DOVector(this Material m, Vector4 endValue, string property, float duration)
        {
            int id = Shader.PropertyToID(property);
            return Tweener.Make(m, duration, () => m.GetVector(id), v => m.SetVector(id, v), a => endValue, Lerp);
        }

        public static Tweener DOOffset(this Material m, Vector2 endValue, float duration)
            => Tweener.Make(m, duration, () => m.mainTextureOffset, v => m.mainTextureOffset = v, a => endValue, Lerp);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
            => Tweener.Make(g, duration, () => g.alpha, v => g.alpha = v, a => endValue, ShortcutExtensions.Lerp);

        public static Tweener DOFade(this Graphic g, float endValue, float duration)
            => Tweener.Make(g, duration, () => g.color, c => g.color = c, a => ShortcutExtensions.Alpha(a, endValue), ShortcutExtensions.Lerp);

        public static Tweener DOColor(this Graphic g, Color endValue, float duration)
            => Tweener.Make(g, duration, () => g.color, c => g.color = c, a => endValue, ShortcutExtensions.Lerp);

        static Tweener Anchored(RectTransform t, float duration, Func<Vector2, Vector2> endFor)
            => Tweener.Make(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, endFor, ShortcutExtensions.Lerp);

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) => Anchored(t, duration, a => endValue);
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration) => Anchored(t, duration, a => new Vector2(endValue, a.y));
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration) => Anchored(t, duration, a => new Vector2(a.x, endValue));

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration)
            => Tweener.Make(t, duration, () => t.sizeDelta, v => t.sizeDelta = v, a => endValue, ShortcutExtensions.Lerp);

        public static Tweener DOPunchAnchorPos(this RectTransform t, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Tweener.Make(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, a => punch, (a, p, e) => a + p * ShortcutExtensions.Punch(e, vibrato));

        public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Tweener.Make(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, a => a,
                (a, b, e) => a + (Vector2)(ShortcutExtensions.Shake(e, vibrato, fadeOut) * strength));

        public static Sequence DOJumpAnchorPos(this RectTransform t, Vector2 endValue, float jumpPower, int numJumps, float duration)
            => ShortcutExtensions.Jump(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, jumpPower, numJumps);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
            => Tweener.Make(r, duration, () => r.color, c => r.color = c, a => ShortcutExtensions.Alpha(a, endValue), ShortcutExtensions.Lerp);

        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
            => Tweener.Make(r, duration, () => r.color, c => r.color = c, a => endValue, ShortcutExtensions.Lerp);
    }
}

/*
 * Plays a bird landing-and-takeoff flight around this object, but only when the level found by
 * index has been won. AnimationStart puts the bird below its rest point and, after a staggered
 * delay, flies it in while fading in. It flaps twice, then flies out past the rest point, and the
 * whole loop repeats forever. AnimationStop swaps that loop for a single flight upward from the
 * rest point. Both methods share one tween field, which is killed before a new tween is built and
 * again on disable.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationBirdFlock : AnimationComponent {
    public Transform bird;
    public float yDistance, xDistance, flapOffset;

    SpriteRenderer    birdSP;
    Animator           birdAnim;
    Tween              animationTween;
    Game.Model.Level  level;

    /// <summary>
    /// Static, so every bird flock shares it and each start is offset from the one before, wrapping
    /// at 20 seconds: a value of 18 plus a random 4 gives 22 % 20 = 2.
    /// </summary>
    static float landingDelay = 0;

    static int FlapParam = Animator.StringToHash("Flap");
    static int FlyingParam = Animator.StringToHash("Flying");

    void Awake() {
        birdSP = bird.GetComponent<SpriteRenderer>();
        birdAnim = bird.GetComponent<Animator>();
    }

    void OnDisable() {
        if (animationTween is object && animationTween.IsPlaying()) {
            animationTween.Kill();
        }
    }

    public override void AnimationStart(int index) {

        // The level is cached after the first successful lookup. If TryGetValue finds nothing,
        // level stays null and the method returns, so the next call tries again.
        if (level == null) {
            GameManager.Player.Progress.TryGetValue(index, out level);
        }

        if (level == null || !level.Won) {
            return;
        }

        if (animationTween is object && animationTween.IsPlaying()) {
            animationTween.Kill();
        }

        // Start offset: a random horizontal value in [-xDistance, xDistance] and yDistance below
        // the rest point.
        Vector2 distance = new Vector2(Random.Range(-xDistance, xDistance), -yDistance);
        // The bird starts at Utils.ClearWhite so that the 0.5 s fade below brings its alpha up to
        // 1.
        birdSP.color = Utils.ClearWhite;
        bird.localPosition = distance;
        // Points the sprite along the offset angle plus 90 degrees: for a straight-down offset (0,
        // -yDistance), Atan2 gives -90, so the rotation is 0.
        bird.localRotation = Quaternion.Euler(Vector3.forward * (Mathf.Rad2Deg * Mathf.Atan2(distance.y, distance.x) + 90));
        birdAnim.SetBool(FlyingParam, true);

        landingDelay = (landingDelay + Random.Range(2f, 6f)) % 20;

        // Steps: wait, move to the rest point over 2 s while fading in, land, flap twice
        // flapOffset apart, take off, then move to the mirrored offset, fading out over the last
        // 0.5 s (delay 1.5 + 0.5 = 2). The distance and delay are computed once, so every loop
        // reuses them.
        animationTween = DOTween.Sequence()
            .AppendInterval(landingDelay)
            .Append(bird.DOLocalMove(Vector3.zero, 2).SetEase(Ease.OutQuad))
            .Join(birdSP.DOFade(1, 0.5f))
            .AppendCallback(() => {
                birdAnim.SetBool(FlyingParam, false);
            })
            .AppendInterval(flapOffset)
            .AppendCallback(() => birdAnim.SetTrigger(FlapParam))
            .AppendInterval(flapOffset)
            .AppendCallback(() => birdAnim.SetTrigger(FlapParam))
            .AppendCallback(() => birdAnim.SetBool(FlyingParam, true))
            .Append(bird.DOLocalMove(-distance, 2).SetEase(Ease.InQuad))
            .Join(birdSP.DOFade(0, 0.5f).SetDelay(1.5f))
            .SetLoops(-1);
    }

    public override void AnimationStop(int index) {

        // Uses the level cached by AnimationStart; if no won level was ever found, stopping does
        // nothing.
        if (level == null || !level.Won) {
            return;
        }

        if (animationTween is object && animationTween.IsPlaying()) {
            animationTween.Kill();
        }

        // Exit target is 1.5 × yDistance above the rest point, at a new random horizontal offset.
        Vector2 distance = new Vector2(Random.Range(-xDistance, xDistance), yDistance * 1.5f);
        birdSP.color = Color.white;
        bird.localPosition = Vector3.zero;
        // Minus 90 here, against plus 90 in AnimationStart, because this offset points up: for (0,
        // 1.5·yDistance), Atan2 gives 90, so the rotation is 0.
        bird.localRotation = Quaternion.Euler(Vector3.forward * (Mathf.Rad2Deg * Mathf.Atan2(distance.y, distance.x) - 90));
        birdAnim.SetBool(FlyingParam, true);

        // A one-shot flight with no loops; Flying is cleared only once the bird has arrived and
        // faded out.
        animationTween = DOTween.Sequence()
            .Append(bird.DOLocalMove(distance, 2).SetEase(Ease.InQuad))
            .Join(birdSP.DOFade(0, 0.5f).SetDelay(1.5f))
            .OnComplete(() => birdAnim.SetBool(FlyingParam, false));
    }
}

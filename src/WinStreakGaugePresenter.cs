/*
 * Shows win streak progress with a fill and a cursor that share one ratio, changed either at once
 * or by a tween. Present takes a one-based level, turns it into an index, maps the index into the
 * range from ratioMinStep to ratioMaxStep, and remembers it so the next animated call starts from
 * there. A gauge that has never shown a level hides both images when asked for level 0.
 */
using DG.Tweening;
using UnityEngine;

public class WinStreakGaugePresenter : MonoBehaviour {

  [SerializeField]
  protected WinStreakImageFillPresenter imageFill;

  [SerializeField]
  protected WinStreakCursorPresenter cursor;

  [SerializeField]
  [Range(0f, 1f)]
  protected float ratioMinStep;

  [SerializeField]
  [Range(0f, 1f)]
  protected float ratioMaxStep = 1f;

  protected Sequence anim;
  protected int currentWinStreakIndex = -1;

  void Awake() {

  }

  public void Present(int winStreakLevel, bool animated = false) {

    if (anim != null && anim.IsPlaying()) {
      // Completing the running sequence jumps the fill and cursor to its end, so the new change
      // starts from a settled position.
      anim.Complete();
    }

    // currentWinStreakIndex is -1 until a level is shown; after that, level 0 gives index -1,
    // which draws an empty gauge and fades the cursor out instead of hiding the images.
    bool visible = currentWinStreakIndex >= 0;
    if (!visible && winStreakLevel == 0) {
      if (cursor) {
        cursor.Image.enabled = false;
      }
      if (imageFill) {
        imageFill.Image.enabled = false;
      }
      return;
    }
    if (cursor) {
      cursor.Image.enabled = true;
    }
    if (imageFill) {
      imageFill.Image.enabled = true;
    }
    int winStreakIndex = winStreakLevel - 1;

    if (animated) { // animation

      // When nothing has been shown yet, the tween starts one step below the target; for example,
      // level 2 animates from index 0 to index 1.
      float fromRatio = CalcRatio(visible ? currentWinStreakIndex : winStreakIndex - 1);
      float toRatio = CalcRatio(winStreakIndex);
      anim = DOTween.Sequence().
          Append(DOTween.To(
              (r) => ApplyRatio(r),
              fromRatio,
              toRatio,
              0.8f).
              SetEase(visible && (toRatio < ratioMinStep || toRatio > ratioMaxStep) ? Ease.InCubic : Ease.OutBack)
          ).AppendCallback(() => {
            // The tick sound plays only when a real level is reached; for index -1, AnimCursor
            // fades the cursor out instead.
            if (winStreakIndex >= 0) {
              GameManager.Sound.Play(Sound.Counter_Tick);
            }
          }).
          Append(AnimCursor(winStreakIndex >= 0)

          );

    }
    else { // instant
      float toRatio = CalcRatio(winStreakIndex);
      ApplyRatio(toRatio);
    }
    currentWinStreakIndex = winStreakIndex;
  }

  private float CalcRatio(int winStreakIndex) {
    int maxWinStreakIndex = Config.WinStreakMaxLevel - 1;
    if (winStreakIndex < 0) {
      return 0f;
    }
    if (winStreakIndex > maxWinStreakIndex) {
      return 1f;
    }

    // For example, WinStreakMaxLevel 3 gives a maximum index of 2, so index 1 gives f = 0.5,
    // halfway between ratioMinStep and ratioMaxStep; a single-level config maps index 0 to
    // ratioMinStep.
    float f = maxWinStreakIndex != 0 ? Mathf.Clamp01((float)winStreakIndex / maxWinStreakIndex) : 0f;
    return Mathf.Lerp(ratioMinStep, ratioMaxStep, f);
  }

  private void ApplyRatio(float ratio) {
    if (imageFill) {
      imageFill.Ratio = ratio;
    }
    if (cursor) {
      cursor.Ratio = ratio;
    }
  }

  private Tween AnimCursor(bool visible) {

    if (!cursor) {
      return null;
    }

    if (!visible) {
      return DOTween.Sequence().
        Append(cursor.Image.DOFade(0f, 0.1f));
    }

    // Squashes the cursor to x 0.9 and y 1.2 over 0.2 s while it fades in, then eases it back to
    // scale 1.
    return DOTween.Sequence().
      Append(cursor.gameObject.transform.DOScaleX(0.9f, 0.2f).SetEase(Ease.InCubic)).
      Join(cursor.Image.DOFade(1f, 0.1f)).
      Join(cursor.gameObject.transform.DOScaleY(1.2f, 0.2f).SetEase(Ease.InCubic)).
      Append(cursor.gameObject.transform.DOScale(1f, 0.2f).SetEase(Ease.OutCubic));
  }

}

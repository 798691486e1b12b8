/*
 * Spins rotator by full turns about its local Z axis. On start it eases in for one turn, then
 * hands off to AnimUtil.Rotate. On stop it replaces that with one last turn that eases out.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationRotation : AnimationComponent {
    public float duration;
    public Transform rotator;

    Sequence rotation;

    public override void AnimationStart(int index) {
        if (rotation is object && rotation.IsPlaying()) {
            rotation.Kill();
        }

        // With LocalAxisAdd, -360 on Z adds one full turn to the current angle rather than aiming
        // at an absolute angle, which would be a zero-length move.
        var rotationHalf = Vector3.forward * -360;
        // OnComplete reassigns rotation, so a later stop kills the continuing spin and not the
        // finished sequence.
        rotation = DOTween.Sequence().Append(rotator.DORotate(rotationHalf, duration, RotateMode.LocalAxisAdd).SetEase(Ease.InSine)).OnComplete(() => {
            rotation = AnimUtil.Rotate(rotator, duration);
        });
    }

    public override void AnimationStop(int index) {
        if (rotation is object && rotation.IsPlaying()) {
            rotation.Kill();
        }

        var rotationHalf = Vector3.forward * -360;
        // There is no OnComplete here, so the rotator ends one turn further on and stays there.
        rotation = DOTween.Sequence().Append(rotator.DORotate(rotationHalf, duration, RotateMode.LocalAxisAdd).SetEase(Ease.OutSine));
    }
}

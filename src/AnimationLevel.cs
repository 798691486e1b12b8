/*
 * Plays one of two particle sets for a level: defeatedParticles when its Won flag is set,
 * normalParticles otherwise. The level is looked up on the first start and cached, and stop checks
 * the same cached level to choose which set to stop.
 */
using UnityEngine;

using DG.Tweening;
using Game.Model;

public class AnimationLevel : AnimationComponent {
    public ParticleSystem[] normalParticles;
    public ParticleSystem[] defeatedParticles;

    Level level;

    public override void AnimationStart(int index) {

        // If there is no info for this index, or GetLevelOrNew returns null, nothing plays and the
        // next start tries the lookup again.
        if (level == null) {
            var info = GameManager.Get.GetLevel(index);
            if (info != null) {
                level = GameManager.PlayerManager.GetLevelOrNew(info, true);
            }
            if (level == null)
                return;
        }

        if (level.Won) {
            for (int i = 0, length = defeatedParticles.Length; i < length; ++i) {
                defeatedParticles[i].Play();
            }
        }
        else {
            for (int i = 0, length = normalParticles.Length; i < length; ++i) {
                normalParticles[i].Play();
            }
        }
    }

    public override void AnimationStop(int index) {

        // Stop does nothing if no start ever resolved a level.
        if (level == null)
            return;

        if (level.Won) {
            for (int i = 0, length = defeatedParticles.Length; i < length; ++i) {
                defeatedParticles[i].Stop();
            }
        }
        else {
            for (int i = 0, length = normalParticles.Length; i < length; ++i) {
                normalParticles[i].Stop();
            }
        }
    }
}

/*
 * Plays every particle system in normalParticles on start and stops all of them on stop; the index
 * argument is not used.
 */
using UnityEngine;

using DG.Tweening;
using Game.Model;

public class AnimationIsland : AnimationComponent {
    public ParticleSystem[] normalParticles;

    Level level;

    public override void AnimationStart(int index) {
        for (int i = 0, length = normalParticles.Length; i < length; ++i) {
            normalParticles[i].Play();
        }
    }

    public override void AnimationStop(int index) {
        for (int i = 0, length = normalParticles.Length; i < length; ++i) {
            normalParticles[i].Stop();
        }
    }
}

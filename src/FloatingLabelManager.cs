/*
 * Shows floating text labels over the game. ShowMessage drives one reusable label and cancels
 * whatever it was playing. Every other Play method wraps a label animation in a factory and hands
 * it to ShowLabel. ShowLabel queues these factories, and ExecuteLabels plays them one at a time,
 * fetching a fresh label for each and waiting for its DOTween sequence to finish before starting
 * the next. The hero-based methods pick the animation from the hero's stone color and pass the
 * hero definition's name with "_s" appended.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;

public class FloatingLabelManager : MonoBehaviour
{
    FloatingLabel floatingLabelUI;
    /// <summary>
    /// Fetches a new label only while no ShowMessage sequence exists, i.e. on first use; after that
    /// ShowMessage keeps reusing the same instance.
    /// </summary>
    FloatingLabel FloatingLabelUI
    {
        get
        {
            if(labelUISequence ==null)
            {
                floatingLabelUI = FloatingLabel.GetNew();
            }

            return floatingLabelUI;
        }
    }

    Sequence labelUISequence;

    /// <summary>
    /// Pending animations; each entry receives the label it should animate and returns the sequence
    /// to wait on.
    /// </summary>
    Queue<Func<FloatingLabel, Sequence>> messageQueue;

    /// <summary>
    /// Non-null while ExecuteLabels is running; ShowLabel checks it so a second coroutine is not
    /// started.
    /// </summary>
    Coroutine labelExecutioner;

    void Awake()
    {
    	Log.d("FloatingLabelManager Awake");
        messageQueue = new Queue<Func<FloatingLabel, Sequence>>();
    }

    public void ShowMessage(string message, bool wrapText = true)
    {
        if (labelUISequence != null)
        {
            // Kill(false) stops the running sequence without jumping it to its end, so a new
            // message replaces the old one at once instead of waiting behind it.
            labelUISequence.Kill(false);
        }

        labelUISequence = FloatingLabelUI.PlayFloatAnimation(message, wrapText);
    }

    public void PlayHealthRestoreAnimation(string textKey)
    {
        ShowLabel((l) =>
        {
            return l.PlayHealthRestoreAnimation(textKey);
        });
    }

    public void PlayShuffleAnimation(string textKey)
    {
        ShowLabel((l) =>
        {
            return l.PlayShuffleAnimation(textKey, () =>
            {
                // The shuffle and combo labels destroy themselves when their animation completes,
                // using the label captured by the closure.
                Destroy(l.gameObject);
            });
        });
    }

    public void PlayComboAnimation(string textKey)
    {
        ShowLabel((l) =>
        {
            return l.PlayComboAnimation(textKey, ()=>
            {
                Destroy(l.gameObject);
            });
        });
    }

    public void PlayBlockAnimation(string textKey)
    {
        ShowLabel((l) =>
        {
            return l.PlayBlockAnimation(textKey);
        });
    }

    public void PlaySpecialStoneAnimation(string textKey)
    {
        ShowLabel((l) =>
        {
            return l.PlaySpecialStoneAnimation(textKey);
        });
    }

    public void PlayBonusWave()
    {
        ShowLabel((l) =>
        {
            return l.PlayBonusWaveAnimation();
        });
    }

    public void PlayCrit(Hero hero)
    {
        // The bonus is computed when the crit happens, not when the queued label plays, and the
        // int cast truncates. For example, attack 100, charge 0.5 and CritFactor 1.5 give 100 *
        // 0.5 * 0.5 = 25, shown as "+25".
        int critical = (int)(hero.CurrentAttackPower * hero.Charge * (GameManager.Cfg.CritFactor - 1));
        ShowLabel((l) =>
        {
            return l.PlayCritAnimation(hero.color.ToLabelColor(), $"{"critical".LocalizedString()} +{critical}");
        });
    }

    public void PlayAuraStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            // Yellow heroes get the battle-cry label; every other color falls back to the
            // arcane-power label tinted with the hero's color.
            if(hero.color == StoneColor.Yellow)
            {
                return l.PlayBattleCryAnimation($"{hero.Model.Hero.Definition.name}_s");
            }
            return l.PlayArcanePowerAnimation($"{hero.Model.Hero.Definition.name}_s", hero.color);
        });
    }

    public void PlayArmorStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            // Yellow shows armor, red shows arcane power, and any other color shows the generic
            // special-stone label.
            if(hero.color == StoneColor.Yellow)
            {
                return l.PlayArmorAnimation($"{hero.Model.Hero.Definition.name}_s");
            }
            else if(hero.color == StoneColor.Red)
            {
                return l.PlayArcanePowerAnimation($"{hero.Model.Hero.Definition.name}_s", hero.color);
            }
            return l.PlaySpecialStoneAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlayPoisonStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayPoisonAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlayAroundBomb(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayDiamondBlastAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlayVerticalBomb(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayVerticalBomb($"{hero.Model.Hero.Definition.name}_s", hero.color);
        });
    }

    public void PlayHorizontalBomb(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayHorizontalBomb($"{hero.Model.Hero.Definition.name}_s", hero.color);
        });
    }

    public void PlayConverter(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayBarrageAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlayImmuneStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            // Purple shows stealth, red a divine shield, and other colors the generic
            // special-stone label.
            if(hero.color == StoneColor.Purple)
            {
                return l.PlayStealthAnimation($"{hero.Model.Hero.Definition.name}_s");
            }
            else if(hero.color == StoneColor.Red)
            {
                return l.PlayDivineShield($"{hero.Model.Hero.Definition.name}_s");
            }
            return l.PlaySpecialStoneAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlayLeachStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayDrainLifeAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlaySplashStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            // Blue shows lightning, purple a rain of thorns, and other colors the generic
            // special-stone label.
            if(hero.color == StoneColor.Blue)
            {
                return l.PlayLightningAnimation($"{hero.Model.Hero.Definition.name}_s");
            }
            else if(hero.color == StoneColor.Purple)
            {
                return l.PlayRainThornsAnimation($"{hero.Model.Hero.Definition.name}_s");
            }
            return l.PlaySpecialStoneAnimation($"{hero.Model.Hero.Definition.name}_s");
        });
    }

    public void PlayStunStone(Hero hero)
    {
        ShowLabel((l) =>
        {
            return l.PlayStunAnimation(hero.color.ToLabelColor(), $"{hero.Model.Hero.Definition.name}_s");
        });
    }

    void ShowLabel(Func<FloatingLabel, Sequence> animation)
    {
        // Safe to enqueue while a label is playing: the running loop re-checks the count after
        // each wait and picks up the new entry.
        messageQueue.Enqueue(animation);

        if(labelExecutioner == null)
        {
            labelExecutioner = StartCoroutine(ExecuteLabels());
        }
    }

    IEnumerator ExecuteLabels()
    {
        while(messageQueue.Count > 0)
        {
            // Each queued animation gets its own label from the content store, parented under this
            // manager.
            var label = GameManager.GetContent.GetItem<FloatingLabel>("FloatingLabel");
            label.transform.SetParent(this.transform);
            yield return messageQueue.Dequeue().Invoke(label).WaitForCompletion();
        }
        // Cleared only once the queue is empty, so the next ShowLabel restarts the loop.
        labelExecutioner = null;
    }
}

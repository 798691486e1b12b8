/*
 * Shows the player's key chest on the map as an icon, a "keys/needed" counter, and closed or
 * opened art that pulses once the chest can be opened. PresentKeyChest stores the chest and fills
 * the display. AnimateKeys then flies new keys from random screen points into the icon and counts
 * them up one by one. The CanBeOpened setter switches between the closed and opened states. While
 * the object lives, UpdateText is hooked to the popup manager's child-count event and refreshes
 * the counter from the player's current chest.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using DG.Tweening;
using Game.Model;

/// <summary>
/// Key chest presenter.
/// </summary>
public class KeyChestPresenter : MonoBehaviour 
{
    public GameObject KeyChestContainer;
    public Image KeyChestIcon;
    public Image starIcon;
    public LocalTextMeshUGUI KeyChestToOpenTitleLabelLocal;
    public TextMeshProUGUI KeyChestKeyAmountLabel;
    public GameObject openLabel;
    /// <summary>
    /// AnimateKeys spawns one of these per key, and each one must carry a ParticleSystem, which
    /// plays as the sparkle.
    /// </summary>
    public GameObject prefabKey;
    /// <summary>
    /// The keys fly to this target while the Island tab is selected.
    /// </summary>
    public Transform keyChestIconContainer;
    public GameObject keyChestClosed;
    public GameObject keyChestOpened;
    public ParticleSystem openParticleSystem;

    /// <summary>
    /// Pulse tween that runs while the chest can be opened; null means it is not pulsing, which
    /// stops the setter from starting a second pulse.
    /// </summary>
    Sequence pulsation;
    /// <summary>
    /// Chest given to the last PresentKeyChest call; AnimateKeys reads it and shows nothing while
    /// it is null.
    /// </summary>
    KeyChest keyChest;
    
    public KeyChestPresenter()
    {
    }

    /// <summary>
    /// Subscribes here and unsubscribes in OnDestroy, so the event never calls into a destroyed
    /// presenter.
    /// </summary>
    public void Start()
    {
        var pm = GameManager.PopupManager;
        if (pm != null)
        {
            pm.OnChildCountChange += UpdateText;
        }
    }

    public void OnDestroy()
    {
        var pm = GameManager.PopupManager;
        if (pm != null)
        {
            pm.OnChildCountChange -= UpdateText;
        }
    }

    public void PresentKeyChest(KeyChest keyChest)
    {
        // The container stays hidden for a null chest and also until the tutorial step count
        // reaches Config.MaxTutorialStep.
        KeyChestContainer.SetActive(keyChest != null && GameManager.Player.TutsPlayed >= Config.MaxTutorialStep);        
        
        if (keyChest == null)
        {
            return;
        }

        this.keyChest = keyChest;

        if (KeyChestIcon)
        {
            this.KeyChestIcon.sprite = keyChest.Icon;            
        }

        if (KeyChestKeyAmountLabel)
        {
            string fmt = "{0}/{1}";
            // For example, 3 keys of 10 needed reads "3/10".
            string str = string.Format(fmt, keyChest.Keys, keyChest.KeysToOpen);
            this.KeyChestKeyAmountLabel.text = str;
        }

        CanBeOpened = keyChest.CanBeOpened;
    }

    public bool CanBeOpened
    {
        // Write-only; it switches every open/closed element together so they never disagree.
        set
        {
            if (openLabel)
            {
                openLabel.SetActive(value);
            }

            if (keyChestClosed)
            {
                keyChestClosed.SetActive(value == false);
            }

            if (keyChestOpened)
            {
                keyChestOpened.SetActive(value == true);
            }

            if (KeyChestToOpenTitleLabelLocal)
            {
                // An openable chest shows the key "tap_to", and any other chest shows "to_open".
                KeyChestToOpenTitleLabelLocal.Key = value ? "tap_to" : "to_open";
            }

            this.starIcon.enabled = !value;

            // An openable chest shows no counter.
            if (value)
            {
                this.KeyChestKeyAmountLabel.text = string.Empty;
            }                

            // The scale is reset before the pulse starts or is killed, so a pulse stopped midway
            // never leaves the chest enlarged.
            if (value && pulsation == null)
            {
                transform.localScale = Vector3.one;
                pulsation = AnimUtil.Pulsate(transform, 0.05f);
            }
            else if (value == false && pulsation != null)
            {
                transform.localScale = Vector3.one;
                pulsation.Kill();
                pulsation = null;
            }
        }
    }   

    /// <summary>
    /// The int from the event is ignored, and the chest is read again from GameManager.Player
    /// rather than from the stored field. It only acts while the chest is not openable: it pushes
    /// that state to the map menu's presenter and rewrites this presenter's label.
    /// </summary>
    public void UpdateText(int a)
    {
        KeyChest kc = GameManager.Player.KeyChest;
        if (kc != null)
        {
            if (kc.CanBeOpened == false)
            {
                GameManager.MainMenu.MapMenu.KeyChestPresenter.CanBeOpened = kc.CanBeOpened;

                string fmt = "{0}/{1}";
                this.KeyChestKeyAmountLabel.text = string.Format(fmt, kc.Keys, kc.KeysToOpen);
            }
        }
    }

    public void AnimateKeys(int keyCount)
    {
        // Unlike PresentKeyChest, this ignores the tutorial condition.
        KeyChestContainer.SetActive(keyChest != null);

        if (keyChest == null)
        {
            return;
        }

        string localizedFormat = "{0}/{1}";
        // The counter starts at the total minus the keys in flight, and each landing adds one.
        // With 5 keys, keyCount 3 and 10 needed, it shows 2/10, 3/10, 4/10, then 5/10. Every
        // landing callback captures keySum, so they all share one count.
        float keySum = keyChest.Keys - keyCount;
        string str = string.Format(localizedFormat, keySum, keyChest.KeysToOpen);
        KeyChestKeyAmountLabel.text = str;

        // Bounce tween on the destination icon, shared by all keys so each landing kills the
        // previous bounce before starting its own.
        Tweener t1 = null; 

        for (int i = 0; i < keyCount; i++)
        {
            GameObject key = Instantiate(prefabKey);
            ParticleSystem psSparkle = key.GetComponent<ParticleSystem>();

            key.transform.SetParent(GameManager.MainMenu.transform);
            key.transform.localScale = Vector3.zero;
            // The world position is picked at random, with x in -3..3 and y in -4..-2.
            key.transform.position = new Vector3(UnityEngine.Random.Range(-3.0f, 3.0f), UnityEngine.Random.Range(-4.0f, -2.0f));

            Vector3 start = key.transform.position;

            Vector3 dest;
            Transform destTransform;
            // Off the Island tab, the keys fly to that tab's button icon instead.
            if (GameManager.MainMenu.TabBarController.SelectedIndex == TabBarController.Menu.Island)
            {
                dest = keyChestIconContainer.position;
                destTransform = keyChestIconContainer;                
            }
            else
            {
                destTransform = GameManager.MainMenu.TabBarController.tabBarMenu.GetTabBarButton(TabBarController.Menu.Island).icon.transform;
                dest = destTransform.position;
            }

            // Speed grows with the Manhattan distance to the target. LeanTween derives the move
            // time from distance over speed, so near and far keys arrive in similar time.
            float speed = (Mathf.Abs(dest.y - start.y) + Mathf.Abs(dest.x - start.x)) * 8;            

            // Copy of the loop index for the closures; it serves as the sound step and marks the
            // last key.
            int temp = i;
            // The sparkle and the scale-in are both delayed by i times Config.FlyingKeyOffset, so
            // the keys appear one after another.
            LeanTween.delayedCall(i * Config.FlyingKeyOffset, () => { psSparkle.Play(); } );

            LeanTween.scale(key, Vector3.one, 0.4f).setOnComplete(() => 
                {                    
                    LeanTween.move(key, dest, 1.0f).setEase(LeanTweenType.easeInBack).setOvershoot(0.6f).setOnComplete((object obj) =>
                    {                                   
                        keySum++;
                        string str2 = string.Format(localizedFormat, keySum, keyChest.KeysToOpen);
                        KeyChestKeyAmountLabel.text = str2;

                        if (t1 != null)
                        {
                            t1.Kill();
                        }

                        GameManager.Sound.PlaySequence(Sound.UI_Flying_Gold, temp);
                        // Jumps the target to 1.4 scale and tweens it back to 1 over 0.2 s.
                        destTransform.localScale = Vector3.one * 1.4f;
                        t1 = destTransform.DOScale(Vector3.one, 0.2f);
                        
                        Destroy(key);

                        // The key with index keyCount - 1 runs the final update. It sets the open
                        // state and then either plays the open effects or writes the real total.
                        if (temp == (keyCount - 1))
                        {
                            CanBeOpened = keyChest.CanBeOpened;
                            if (keyChest.CanBeOpened == true)
                            {
                                str = string.Format(localizedFormat, keyChest.Keys, keyChest.KeysToOpen);
                                KeyChestKeyAmountLabel.text = string.Empty;

                                transform.DOPunchScale(Vector3.one * 0.35f, 0.4f, 0, 1.0f);
                                openParticleSystem.Play();
                                GameManager.Sound.Play(Sound.Card_Obtained);
                                GameManager.Sound.Play(Sound.UI_ChestOpened);
                            }
                            else
                            {
                                str = string.Format(localizedFormat, keyChest.Keys, keyChest.KeysToOpen);
                                KeyChestKeyAmountLabel.text = str;
                            }
                        }                        
                    }).setOnCompleteParam(this).setSpeed(speed).setOnUpdate((float val)=>
                        {                            
                            float yPos = key.transform.position.y;
                            // Shrinks the key from full size to half as it covers the vertical
                            // distance to the target.
                            float ratio = Mathf.Abs(yPos - start.y) / Mathf.Abs(dest.y - start.y);
                            float scale = Mathf.Lerp(1, 0.5f, ratio);

                            key.transform.localScale = new Vector3(scale, scale, 1.0f);
                         });
                        
                   
                    // Rotates the key around its local z axis while it flies.
                    LeanTween.rotateAroundLocal(key, new Vector3(0, 0, 0.5f), 30, 1.5f).setEase(LeanTweenType.easeOutSine);
                    
                }).setOvershoot(2).setEase(LeanTweenType.easeOutBack).setDelay(i * Config.FlyingKeyOffset);
        }
    }
}

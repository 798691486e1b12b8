/*
 * Shows short animated text callouts, such as wave clear, boss warning, crits, status effects and
 * ability names, on a TextMeshPro label. Some of them play over a sprite background whose material
 * is faded or swept through its _Progress value. A label is fetched through GetNew and parented
 * under the label manager. Then one Play method places, colors and localizes the text and returns
 * a DOTween Sequence that times the whole effect. Per-character effects feed a 0-to-1 progress
 * value into a component taken from the manager and call UpdateText on each tween step, which
 * writes the result to the mesh. Most Play methods destroy the label when their sequence ends;
 * those taking a callback hand control back instead.
 */
using Game.Style;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using static Game.Style.Colors;

public class FloatingLabel : MonoBehaviour
{
    /// <summary>
    /// Looks up a "FloatingLabel" item in the game's content store and parents it under the label
    /// manager's transform. It is returned without any text or timing; the caller picks a Play
    /// method to set those.
    /// </summary>
    public static FloatingLabel GetNew()
    {
        var item = GameManager.GetContent.GetItem<FloatingLabel>("FloatingLabel");
        item.transform.SetParent(GameManager.FloatingLabelManager.transform);
        return item;
    }

    /// <summary>
    /// Every Play method writes text, color, scale and position here, and this label's mesh is what
    /// UpdateText rewrites character by character.
    /// </summary>
    public TextMeshPro text;
    /// <summary>
    /// Background sprite whose material carries the _Progress float and the tint faded in by the
    /// wave-clear, boss and positioned PlayAnimation effects; most other effects switch it off.
    /// </summary>
    public SpriteRenderer bg;
    /// <summary>
    /// Inspector colors: waveClearBgColor tints the wave-clear background and bossBgColor the boss
    /// warning. yellowTextColor is the end color of the wave-clear reveal and the text color of the
    /// positioned PlayAnimation overload. enemyColor colors the block callout.
    /// </summary>
    public Color waveClearBgColor;
    public Color bossBgColor;
    public Color yellowTextColor;
    public Color enemyColor;

    /// <summary>
    /// Rest positions of the mesh vertices, four per visible character, captured by Reload or
    /// lazily by UpdateText. The position helpers read it as the unmodified base.
    /// </summary>
    [NonSerialized] public Vector3[] vertOrigin;

    /// <summary>
    /// Output vertex buffer written to the mesh at the end of each UpdateText; it is sized to the
    /// mesh vertex count and reallocated only when that count changes.
    /// </summary>
    [NonSerialized] public Vector3[] vertNew;

    /// <summary>
    /// Per-vertex colors indexed like the vertices, four entries per character. SetCharColor edits
    /// them in place and UpdateText writes them back to the mesh.
    /// </summary>
    [NonSerialized] public Color32[] colors;

    /// <summary>
    /// Holds whichever array the latest SetCharPosition or ScaleChar used as its base; it is only
    /// read inside those calls.
    /// </summary>
    private Vector3[] stackedArray;

    /// <summary>
    /// Name of the background shader's progress float. The DOFloat tweens use it by name, and it is
    /// turned into an ID once for SetFloat.
    /// </summary>
    private static string shaderColorProperty = "_Progress";
    /// <summary>
    /// -1 marks the ID as not yet looked up. Because it is static, the first label to wake resolves
    /// it for every later one.
    /// </summary>
    private static int shaderProperyID = -1;

    /// <summary>
    /// Resolves the shader ID if needed, moves the label root to the world origin and snapshots the
    /// mesh through Reload.
    /// </summary>
    public void Awake()
    {
        if (shaderProperyID == -1)
        {
            shaderProperyID = Shader.PropertyToID(shaderColorProperty);
        }

        transform.position = Vector3.zero;
        Reload();
    }

    /// <summary>
    /// Boss warning: calls the DragonAhead overload that takes a color, with the "dragon_ahead" key
    /// and the boss background tint. Timing and the callback are that overload's.
    /// </summary>
    public Sequence PlayBossAnimation(UnityAction callback = null)
    {
        return PlayDragonAheadAnimation("dragon_ahead", bossBgColor, callback);
    }

    /// <summary>
    /// Shows the localized "wave_cleared" text above a fading background, reveals it character by
    /// character, fades it and then calls callback. The label is not destroyed here.
    /// </summary>
    public Sequence PlayWaveClearAnimation(UnityAction callback = null)
    {
        text.transform.position = Vector3.up * 5f;
        text.color = Color.clear;
        text.text = "wave_cleared".LocalizedString();
        text.fontSize = 13;

        // Starts from the inspector tint with zero alpha so the background can fade in from
        // invisible. Color is a struct, so the field itself keeps its alpha.
        var color = waveClearBgColor;
        bg.gameObject.SetActive(true);
        color.a = 0;

        // Progress is reset to 0 before the fade; the DragonAhead overload with a color sweeps
        // this same value between 1 and 0.
        bg.material.SetFloat(shaderProperyID, 0);
        bg.material.color = color;
        // Background timeline: alpha rises to 0.6 in 0.3s, holds for 0.75s and fades out over 1s,
        // 2.05s in total. It runs on its own: the returned sequence does not contain it, so
        // killing that sequence leaves this fade running.
        var seq = DOTween.Sequence()
            .Append(bg.material.DOFade(0.6f, 0.3f))
            .AppendInterval(0.75f).Append(bg.material.DOFade(0f, 1f));

        // The animation components live on the shared label manager, not on this label. Every
        // caller gets the same instance, so each Play method rewrites all the fields it relies on
        // and points FloatingLabel back at itself. A second label configured while the first is
        // still running takes those fields over; UpdateText points FloatingLabel back at the label
        // it draws.
        var sta = GameManager.FloatingLabelManager.GetComponent<ScaleThroughAnimation>();
        sta.FloatingLabel = this;
        sta.magnitud = 0.25f;
        sta.range = 2;
        sta.beforeColor = new Color(1f, 1f, 1f, 0f);
        sta.highlightColor = Color.white;
        sta.afterColor = yellowTextColor;
        sta.Setup();

        // Text timeline: the reveal drives sta.t from 0 to 1 over 1s with OutQuart and redraws on
        // each step, then FinishAnimation runs. A 0.1s pause, a 0.65s fade and a 0.3s pause follow
        // before the callback. That makes 2.05s, the same as the background, so the callback fires
        // as both end.
        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    sta.t = t;
                    UpdateText(sta);
                }, 1f, 1f).SetEase(Ease.OutQuart))
                .AppendCallback(() => { sta.FinishAnimation(); })
                .AppendInterval(0.1f)
                .Append(text.DOFade(0f, 0.65f))
                .AppendInterval(0.3f)
                .AppendCallback(() => { callback?.Invoke(); });
    }

    /// <summary>
    /// Bonus wave banner: plays a win sound, hides the background and places localized "wave_bonus"
    /// at y=7.5. A barrage reveal runs over 1.5s, the text holds for 1s and then fades. It neither
    /// destroys the label nor takes a callback.
    /// </summary>
    public Sequence PlayBonusWaveAnimation()
    {
        GameManager.Sound.Play(Sound.UI_SpinWheel_Win, true);
        bg.gameObject.SetActive(false);
        text.transform.position = Vector3.up * 7.5f;
        text.color = Color.clear;
        text.text = "wave_bonus".LocalizedString();
        text.fontSize = 14;

        var bla = GameManager.FloatingLabelManager.GetComponent<BarrageLabelAnimation>();
        bla.FloatingLabel = this;
        bla.magnitud = 15f;
        bla.baseHeight = 15f;
        bla.colorMagnitud = 5f;
        bla.startColor = Color.white;
        bla.endColor = new Color(1f, 0.81f, 0.21f);
        bla.ease = Ease.InBack;
        bla.colorLerp = false;
        bla.Setup();
        
        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    bla.t = t;
                    UpdateText(bla);
                }, 1f, 1.5f).SetEase(Ease.OutQuart))
                .AppendCallback(()=>bla.FinishAnimation())
                .AppendInterval(1f)
                .Append(text.DOFade(0f, 0.65f));
    }

    /// <summary>
    /// Crit callout in the given color, about 2.5s long. A 0.5s scale-through reveal is followed by
    /// two 0.1 punch scales of 0.5s each. Then a 1s shake fades to transparent white while the text
    /// rises to y=8, and the label is destroyed.
    /// </summary>
    public Sequence PlayCritAnimation(Color color, string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 7f, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 11;

        var sta = GameManager.FloatingLabelManager.GetComponent<ScaleThroughAnimation>();
        sta.FloatingLabel = this;
        sta.magnitud = 0.25f;
        sta.range = 2;
        sta.beforeColor = new Color(1f, 1f, 1f, 0f);
        sta.highlightColor = Color.white;
        sta.afterColor = color;
        sta.Setup();

        var sa = GameManager.FloatingLabelManager.GetComponent<ShakingAnimation>();
        sa.FloatingLabel = this;
        sa.startOffset = 0f;
        sa.endOffset = 0.4f;
        sa.startColor = color;
        sa.endColor = new Color(1f, 1f, 1f, 0f);

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    sta.t = t;
                    UpdateText(sta);
                }, 1f, 0.5f).SetEase(Ease.Linear))
                .AppendCallback(() => { sta.FinishAnimation(); })
                .Append(text.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f))
                .Append(text.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f))
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sa.t = t;
                        UpdateText(sa);
                    }, 1f, 1f)
                    .SetEase(Ease.OutExpo)
                )
                .Join(text.transform.DOMoveY(8f, 1f))
                .AppendCallback(() => { sa.FinishAnimation(); })
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// After delay+0.75s (2.25s with the default delay), the text scales from zero to 1.5 in 0.3s
    /// and holds for 0.5s. It then rises to y=6.5 while fading over 1s, and the label is destroyed.
    /// No per-character effect runs, so UpdateText is never called.
    /// </summary>
    public Sequence PlaySpecialStoneAnimation(string textKey, float delay = 1.5f)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0f, 5f, 0f);
        // Vector2.zero converts to a Vector3 with z=0, so the scale is fully zero on all three
        // axes.
        text.transform.localScale = Vector2.zero;
        text.color = Color.white;
        text.text = textKey.LocalizedString();
        return
            DOTween.Sequence()
                .AppendInterval(delay + 0.75f)
                .Append(text.transform.DOScale(1.5f, 0.3f))
                .AppendInterval(0.5f)
                .Append(text.transform.DOMoveY(6.5f, 1f))
                .Join(text.DOFade(0, 1))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Stun: a 1.5s OutExpo shake whose offset goes from 0.5 to 0 while the color goes from
    /// transparent white to the given color. After a 0.25s hold the text rises to y=6.5 and fades
    /// over 0.5s, then the label is destroyed.
    /// </summary>
    public Sequence PlayStunAnimation(Color color, string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0f, 5, 0f);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12f;

        var sa = GameManager.FloatingLabelManager.GetComponent<ShakingAnimation>();
        sa.FloatingLabel = this;
        sa.startOffset = 0.5f;
        sa.endOffset = 0f;
        sa.startColor = new Color(1f, 1f, 1f, 0f);
        sa.endColor = color;

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    sa.t = t;
                    UpdateText(sa);
                }, 1f, 1.5f).SetEase(Ease.OutExpo))
                .AppendCallback(() => { sa.FinishAnimation(); })
                .AppendInterval(0.25f)
                .Append(text.transform.DOMoveY(6.5f, 0.5f))
                .Join(text.DOFade(0, 0.5f))
                .AppendCallback(() => { Destroy(gameObject); });
    }


    /// <summary>
    /// Armor, 2.85s in total: the text pops from zero to 1.5 in 0.75s (OutExpo) and settles at 1.2
    /// in 0.1s. A 1.5s linear color-through between the orange base and white across range 5
    /// follows, then FinishAnimation, a 0.5s fade and destroy.
    /// </summary>
    public Sequence PlayArmorAnimation(string textKey)
    {
        var color = GameManager.FloatingLabelManager.GetComponent<ColorThroughAnimation>();
        color.FloatingLabel = this;
        color.baseColor = new Color(1f, 0.7176471f, 0f);
        color.color = Color.white;
        color.range = 5;
        color.Setup();

        text.text = textKey.LocalizedString();
        text.color = color.baseColor;
        text.transform.position = new Vector3(0, 5, 0);
        text.transform.localScale = Vector3.zero;
        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1.5f, 0.75f).SetEase(Ease.OutExpo))
                .Append(text.transform.DOScale(1.2f, 0.1f).SetEase(Ease.OutBack))
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    color.t = t;
                    UpdateText(color);
                }, 1f, 1.5f).SetEase(Ease.Linear))
                .AppendCallback(() => { color.FinishAnimation(); })
                .Append(text.DOFade(0f, 0.5f))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Poison, 5s in total: the text starts as transparent purple and fades in over 1.5s, then
    /// holds for 0.5s. A 3s linear scale-out-random pass toward transparent purple follows before
    /// the label is destroyed.
    /// </summary>
    public Sequence PlayPoisonAnimation(string textKey)
    {
        var color = GameManager.FloatingLabelManager.GetComponent<ScaleOutRandomAnimation>();
        color.FloatingLabel = this;
        color.startColor = StoneColor.Purple.ToColor();
        // Color is a struct, so endColor gets its own copy of purple, and zeroing its alpha next
        // leaves startColor opaque.
        color.endColor = color.startColor;
        color.endColor.a = 0;
        color.colorLength = 0.5f;
        color.colorStart = 0.4f;
        color.Setup();

        text.text = textKey.LocalizedString();
        text.color = color.endColor;
        text.transform.position = new Vector3(0, 5, 0);
        return
            DOTween.Sequence()
                .Append(text.DOFade(1f, 1.5f).SetEase(Ease.OutExpo))
                .AppendInterval(0.5f)
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    color.t = t;
                    UpdateText(color);
                }, 1, 3f).SetEase(Ease.Linear))
                .AppendCallback(() => { color.FinishAnimation(); })
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Battle cry: the yellow text grows from zero in 0.25s. A clone behind it is then shown and
    /// punched while the scale-out pass runs twice (0.8s). After that the clone is hidden and a
    /// final pass with scale 0.75 plays for 0.25s before destroy.
    /// </summary>
    public Sequence PlayBattleCryAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = StoneColor.Yellow.ToLabelColor();
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        // The clone is made before the scale is zeroed, so it keeps the text's current scale and
        // color. It sits 0.1 units further along z under the same parent and stays inactive until
        // the grow-in finishes.
        var bText = Instantiate(text.gameObject, text.transform.position + Vector3.forward * 0.1f,
            Quaternion.identity, text.transform.parent);
        bText.SetActive(false);

        text.transform.localScale = Vector3.zero;
        var sa = GameManager.FloatingLabelManager.GetComponent<ScaleOutLabelAnimation>();
        sa.FloatingLabel = this;
        sa.scale = 0.25f;
        sa.startColor = StoneColor.Yellow.ToLabelColor();
        sa.endColor = new Color(1f, 0.95f, 0.95f, 0f);

        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.25f))
                .AppendCallback(() => { bText.SetActive(true); })
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sa.t = t;
                        UpdateText(sa);
                    }, 1f, 0.4f).SetLoops(2)
                    .SetEase(Ease.InSine))
                .Join(bText.transform.DOPunchScale(Vector3.one * 0.05f, 0.4f).SetLoops(2))
                .AppendCallback(() =>
                {
                    // sa is the same component the looping passes used, so the new scale takes
                    // effect from the next tween step, which belongs to the final pass.
                    bText.SetActive(false);
                    sa.scale = 0.75f;
                })
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    sa.t = t;
                    UpdateText(sa);
                }, 1f, 0.25f).SetEase(Ease.InSine))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Same timeline as the battle cry. The given color sets the text's starting color, while the
    /// scale-out pass starts from the green label color and fades to transparent white.
    /// </summary>
    public Sequence PlayArcanePowerAnimation(string textKey, StoneColor color)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = color.ToLabelColor();
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var bText = Instantiate(text.gameObject, text.transform.position + Vector3.forward * 0.1f,
            Quaternion.identity, text.transform.parent);
        bText.SetActive(false);

        text.transform.localScale = Vector3.zero;
        var sa = GameManager.FloatingLabelManager.GetComponent<ScaleOutLabelAnimation>();
        sa.FloatingLabel = this;
        sa.scale = 0.25f;
        sa.startColor = StoneColor.Green.ToLabelColor();
        sa.endColor = new Color(1f, 1f, 1f, 0f);

        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.25f))
                .AppendCallback(() => { bText.SetActive(true); })
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sa.t = t;
                        UpdateText(sa);
                    }, 1f, 0.4f).SetLoops(2)
                    .SetEase(Ease.InSine))
                .Join(bText.transform.DOPunchScale(Vector3.one * 0.05f, 0.4f).SetLoops(2))
                .AppendCallback(() =>
                {
                    bText.SetActive(false);
                    sa.scale = 0.75f;
                })
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    sa.t = t;
                    UpdateText(sa);
                }, 1f, 0.25f).SetEase(Ease.InSine))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Drain life: the text shrinks from 1.5 to 1 while fading in from transparent green (0.25s),
    /// then the clone is shown. After 0.1s the scale-out progress runs backward from 1 to 0 three
    /// times (1.2s) while the clone is punched inward. The text is then set back to opaque green,
    /// the clone hidden, and a 0.5s fade precedes destroy.
    /// </summary>
    public Sequence PlayDrainLifeAnimation(string textKey)
    {
        var endColor = StoneColor.Green.ToLabelColor();
        endColor.a = 0;
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var bText = Instantiate(text.gameObject, text.transform.position + Vector3.forward * 0.1f,
            Quaternion.identity, text.transform.parent);
        bText.SetActive(false);
        text.color = endColor;
        text.transform.localScale = Vector3.one * 1.5f;
        var sa = GameManager.FloatingLabelManager.GetComponent<ScaleOutLabelAnimation>();
        sa.FloatingLabel = this;
        sa.scale = 0.2f;
        sa.startColor = StoneColor.Green.ToLabelColor();
        sa.endColor = Color.clear;

        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.25f))
                .Join(text.DOFade(1f, 0.25f))
                .AppendCallback(() => { bText.SetActive(true); })
                .AppendInterval(0.1f)
                .Append(DOTween.To(() => 1f, (t) =>
                    {
                        sa.t = t;
                        UpdateText(sa);
                    }, 0, 0.4f).SetLoops(3)
                    .SetEase(Ease.InSine))
                .Join(bText.transform.DOPunchScale(Vector3.one * -0.05f, 0.4f, 1)
                    .SetLoops(3).SetEase(Ease.OutExpo))
                .AppendCallback(() =>
                {
                    sa.FinishAnimation();
                    text.color = StoneColor.Green.ToLabelColor();
                    bText.SetActive(false);
                })
                .Append(text.DOFade(0, 0.5f))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Diamond blast: the text grows from zero in 0.25s and then shakes in red with the offset
    /// rising from 0 to 0.05 over 1s. A 0.5s OutExpo scale-out fades it to transparent red, then
    /// the label is destroyed.
    /// </summary>
    public Sequence PlayDiamondBlastAnimation(string textKey)
    {
        // A copy of red with alpha zeroed, used only as the scale-out's end color.
        var endColor = StoneColor.Red.ToLabelColor();
        endColor.a = 0;
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = StoneColor.Red.ToLabelColor();
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;
        text.transform.localScale = Vector3.zero;
        var sa = GameManager.FloatingLabelManager.GetComponent<ShakingAnimation>();
        sa.FloatingLabel = this;
        sa.startOffset = 0f;
        sa.endOffset = 0.05f;
        sa.startColor = StoneColor.Red.ToLabelColor();
        sa.endColor = StoneColor.Red.ToLabelColor();
        
        var sca = GameManager.FloatingLabelManager.GetComponent<ScaleOutLabelAnimation>();
        sca.FloatingLabel = this;
        sca.startColor = StoneColor.Red.ToLabelColor();
        sca.endColor = endColor;
        sca.scale = 0.1f;
        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.25f))
                .AppendCallback(() => { })
                .Append(DOTween.To(() => 0f, (t) =>
                {
                    sa.t = t;
                    UpdateText(sa);
                }, 1f, 1f))
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sca.t = t;
                        UpdateText(sca);
                    }, 1, 0.5f)
                    .SetEase(Ease.OutExpo))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Stealth: a 2s linear color-through from transparent white to purple across range 5.
    /// FinishAnimation and destroy then run in the same callback, so the effect ends by destruction
    /// rather than a fade.
    /// </summary>
    public Sequence PlayStealthAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;
        var sta = GameManager.FloatingLabelManager.GetComponent<ColorThroughAnimation>();
        sta.FloatingLabel = this;
        sta.range = 5;
        sta.baseColor = new Color(1f, 1f, 1f, 0f);
        sta.color = StoneColor.Purple.ToLabelColor();
        sta.Setup();

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sta.t = t;
                        UpdateText(sta);
                    }, 1f, 2f)
                    .SetEase(Ease.Linear)
                )
                .AppendCallback(() =>
                {
                    sta.FinishAnimation();
                    Destroy(gameObject);
                });
    }

    /// <summary>
    /// Barrage: a 1.5s OutQuad TextLabelAnimation reveal and a 0.2s pause, then a 1s
    /// scale-out-random pass to transparent white, then destroy.
    /// </summary>
    public Sequence PlayBarrageAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var bla = GameManager.FloatingLabelManager.GetComponent<TextLabelAnimation>();
        bla.FloatingLabel = this;
        bla.Setup();

        var sra = GameManager.FloatingLabelManager.GetComponent<ScaleOutRandomAnimation>();
        sra.FloatingLabel = this;
        // The second pass starts from the color the first pass's gradient ends at (Evaluate at 1),
        // so the color does not jump between passes.
        sra.startColor = bla.color.Evaluate(1f);
        sra.endColor = new Color(1f, 1f, 1f, 0f);
        sra.colorStart = 0.8f;
        sra.colorLength = 0.2f;
        sra.resetRandom = true;
        sra.scale = 0;
        sra.Setup();

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        bla.t = t;
                        UpdateText(bla);
                    }, 1f, 1.5f)
                    .SetEase(Ease.OutQuad)
                )
                .AppendInterval(0.2f)
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sra.t = t;
                        UpdateText(sra);
                    }, 1f, 1f)
                )
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Lightning, 1.7s in total: a blue barrage reveal (0.25s InSine) and a 0.2s downward punch.
    /// Then a 0.75s color-through from blue to white across range 3, and a 0.5s shake fading to
    /// transparent white, then destroy.
    /// </summary>
    public Sequence PlayLightningAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var bla = GameManager.FloatingLabelManager.GetComponent<BarrageLabelAnimation>();
        bla.FloatingLabel = this;
        bla.magnitud = 15f;
        bla.baseHeight = 15f;
        bla.colorMagnitud = 5f;
        bla.startColor = StoneColor.Blue.ToLabelColor();
        bla.endColor = StoneColor.Blue.ToLabelColor();
        bla.ease = Ease.Linear;
        bla.colorLerp = false;
        bla.Setup();

        var sra = GameManager.FloatingLabelManager.GetComponent<ColorThroughAnimation>();
        sra.FloatingLabel = this;
        sra.baseColor = StoneColor.Blue.ToLabelColor();
        sra.color = Color.white;
        sra.range = 3;
        sra.Setup();

        var sa = GameManager.FloatingLabelManager.GetComponent<ShakingAnimation>();
        sa.FloatingLabel = this;
        sa.startOffset = 0f;
        sa.endOffset = 0f;
        sa.startColor = StoneColor.Blue.ToLabelColor();
        sa.endColor = new Color(1f, 1f, 1f, 0f);
        sa.Setup();

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        bla.t = t;
                        UpdateText(bla);
                    }, 1f, 0.25f)
                    .SetEase(Ease.InSine)
                )
                .Append(text.transform.DOPunchPosition(Vector3.down * 0.25f, 0.2f, 1))
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sra.t = t;
                        UpdateText(sra);
                    }, 1f, 0.75f)
                )
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sa.t = t;
                        UpdateText(sa);
                    }, 1f, 0.5f)
                )
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Same phases and timing as the lightning callout, but in green. The color-through runs from
    /// white to green and the final shake widens to 0.1.
    /// </summary>
    public Sequence PlayRainThornsAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var bla = GameManager.FloatingLabelManager.GetComponent<BarrageLabelAnimation>();
        bla.FloatingLabel = this;
        bla.magnitud = 15f;
        bla.baseHeight = 15f;
        bla.colorMagnitud = 5f;
        bla.startColor = StoneColor.Green.ToLabelColor();
        bla.endColor = StoneColor.Green.ToLabelColor();
        bla.ease = Ease.Linear;
        bla.colorLerp = false;
        bla.Setup();

        var sra = GameManager.FloatingLabelManager.GetComponent<ColorThroughAnimation>();
        sra.FloatingLabel = this;
        sra.baseColor = Color.white;
        sra.color = StoneColor.Green.ToLabelColor();
        sra.range = 3;
        sra.Setup();

        var sa = GameManager.FloatingLabelManager.GetComponent<ShakingAnimation>();
        sa.FloatingLabel = this;
        sa.startOffset = 0f;
        sa.endOffset = 0.1f;
        sa.startColor = StoneColor.Green.ToLabelColor();
        sa.endColor = new Color(1f, 1f, 1f, 0f);
        sa.Setup();

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        bla.t = t;
                        UpdateText(bla);
                    }, 1f, 0.25f)
                    .SetEase(Ease.InSine)
                )
                .Append(text.transform.DOPunchPosition(Vector3.down * 0.25f, 0.2f, 1))
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sra.t = t;
                        UpdateText(sra);
                    }, 1f, 0.75f)
                )
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sa.t = t;
                        UpdateText(sa);
                    }, 1f, 0.5f)
                )
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Vertical bomb: progress runs from 0 to 1 over 1s (OutExpo) with the offset pointing up. The
    /// direction then flips to down and progress runs back from 1 to 0 (InExpo), followed by
    /// FinishAnimation and destroy.
    /// </summary>
    public Sequence PlayVerticalBomb(string textKey, StoneColor color)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var afa = GameManager.FloatingLabelManager.GetComponent<AlternateOffsetAnimation>();
        afa.FloatingLabel = this;
        afa.offset = 1f;
        afa.startColor = new Color(1f, 1f, 1f, 0f);
        afa.endColor = color.ToLabelColor();
        afa.offsetDirection = Vector3.up;
        afa.Setup();

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        afa.t = t;
                        UpdateText(afa);
                    }, 1f, 1f)
                    .SetEase(Ease.OutExpo)
                )
                .AppendCallback(() => { afa.offsetDirection = Vector3.down; })
                .Append(DOTween.To(() => 1f, (t) =>
                    {
                        afa.t = t;
                        UpdateText(afa);
                    }, 0f, 1f)
                    .SetEase(Ease.InExpo)
                )
                .AppendCallback(() =>
                {
                    afa.FinishAnimation();
                    Destroy(gameObject);
                });
    }

    /// <summary>
    /// Same as the vertical version along right then left. Here FinishAnimation also runs between
    /// the two halves, and the start color is fully clear.
    /// </summary>
    public Sequence PlayHorizontalBomb(string textKey, StoneColor color)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.color = Color.clear;
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var afa = GameManager.FloatingLabelManager.GetComponent<AlternateOffsetAnimation>();
        afa.FloatingLabel = this;
        afa.offset = 1f;
        afa.startColor = Color.clear;
        afa.endColor = color.ToLabelColor();
        afa.offsetDirection = Vector3.right;
        afa.Setup();

        return
            DOTween.Sequence()
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        afa.t = t;
                        UpdateText(afa);
                    }, 1f, 1f)
                    .SetEase(Ease.OutExpo)
                )
                .AppendCallback(() =>
                {
                    afa.FinishAnimation();
                    afa.offsetDirection = Vector3.left;
                })
                .Append(DOTween.To(() => 1f, (t) =>
                    {
                        afa.t = t;
                        UpdateText(afa);
                    }, 0f, 1f)
                    .SetEase(Ease.InExpo)
                )
                .AppendCallback(() =>
                {
                    afa.FinishAnimation();
                    Destroy(gameObject);
                });
    }

    /// <summary>
    /// Divine shield: the text rises from y=3 to y=7 over 2.5s in a separate tween. Meanwhile it
    /// fades in to red and grows from 0.85 to 1 over 1.25s. A 1.5s scale-out-random pass then fades
    /// it to transparent white, and the label is destroyed at 2.75s.
    /// </summary>
    public Sequence PlayDivineShield(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 3, 0);
        text.transform.localScale = Vector3.one * 0.85f;
        text.color = new Color(1f, 1f, 1f, 0f);
        text.text = textKey.LocalizedString();
        text.fontSize = 12.0f;

        var sor = GameManager.FloatingLabelManager.GetComponent<ScaleOutRandomAnimation>();
        sor.FloatingLabel = this;
        sor.scale = 0.25f;
        sor.startColor = StoneColor.Red.ToLabelColor();
        sor.endColor = new Color(1f, 1f, 1f, 0f);
        sor.colorStart = 0.5f;
        sor.colorLength = 0.5f;
        sor.Setup();

        // This rise is not part of the returned sequence, so killing that sequence leaves it
        // running; it finishes 0.25s before the destroy.
        DOTween.Sequence()
            .Append(text.transform.DOMoveY(7f, 2.5f).SetEase(Ease.OutQuad)
            );

        return
            DOTween.Sequence()
                .Append(text.DOColor(sor.startColor, 1.25f).SetEase(Ease.OutQuad)
                )
                .Join(text.transform.DOScale(1f, 1.25f).SetEase(Ease.OutQuad))
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        sor.t = t;
                        UpdateText(sor);
                    }, 1f, 1.5f)
                )
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Health restore: the text scales from zero to 1 in 0.3s and holds for 0.5s. The barrage
    /// progress then runs backward from 1 to 0 over 1s (OutQuad) with color lerping on, then
    /// destroy.
    /// </summary>
    public Sequence PlayHealthRestoreAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.transform.localScale = Vector2.zero;
        text.color = Color.white;
        text.text = textKey.LocalizedString();

        var bla = GameManager.FloatingLabelManager.GetComponent<BarrageLabelAnimation>();
        bla.FloatingLabel = this;
        bla.magnitud = 4f;
        bla.baseHeight = 4f;
        bla.colorMagnitud = 2f;
        bla.startColor = new Color(0.885f, 0.510f, 0.460f, 0f);
        bla.endColor = Color.white;
        bla.ease = Ease.Linear;
        bla.colorLerp = true;
        // t starts at 1 before Setup, matching the value the reversed tween begins from.
        bla.t = 1;
        bla.Setup();

        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.3f))
                .AppendInterval(0.5f)
                .Append(DOTween.To(() => 1f, (t) =>
                    {
                        bla.t = t;
                        UpdateText(bla);
                    }, 0f, 1f)
                    .SetEase(Ease.OutQuad)
                )
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Dragon warning without a background, about 4.95s long. The text pops in over 0.3s and pauses
    /// for 0.25s. Then come two pulse tweens, each looped twice at 1s per pass, with 0.1s between
    /// them, and an InBack scale-out before destroy.
    /// </summary>
    public Sequence PlayDragonAheadAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = new Vector3(0, 5, 0);
        text.transform.localScale = Vector2.zero;
        text.color = Color.white;
        text.text = textKey.LocalizedString();

        var bla = GameManager.FloatingLabelManager.GetComponent<ScaleOutLabelAnimation>();
        bla.FloatingLabel = this;
        bla.scale = 0.25f;
        bla.startColor = Color.white;
        bla.endColor = Color.white;
        bla.Setup();

        // The scale tween is kept in a variable so its overshoot can be set before it is appended.
        var bls = text.transform.DOScale(1f, 0.3f);
        bls.easeOvershootOrAmplitude = 10;

        return
            DOTween.Sequence()
                .Append(bls)
                .AppendInterval(0.25f)
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        bla.t = t;
                        UpdateText(bla);
                    }, 1f, 1f)
                    .SetEase(Ease.InOutQuad).SetLoops(2)
                )
                .AppendInterval(0.1f)
                .Append(DOTween.To(() => 0f, (t) =>
                    {
                        bla.t = t;
                        UpdateText(bla);
                    }, 1f, 1f)
                    .SetEase(Ease.InOutQuad).SetLoops(2)
                )
                .Append(text.transform.DOScale(0, 0.3f).SetEase(Ease.InBack))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// The combo callout is the plain scale-up animation, with callback passed straight through.
    /// </summary>
    public Sequence PlayComboAnimation(string textKey, UnityAction callback)
    {
        return PlayScaleUpAnimation(textKey, callback);
    }

    /// <summary>
    /// Shuffle banner: hides the background and shows the localized "shuffle" word scrambled. After
    /// a 0.2s scale-in it reshuffles five times, 0.05s apart, then shows the word in order. It
    /// holds for 0.2s, rises to y=1 and scales out before calling callback; the label is not
    /// destroyed.
    /// </summary>
    public Sequence PlayShuffleAnimation(string textKey, UnityAction callback)
    {
        bg.gameObject.SetActive(false);
        var shuffleText = "shuffle".LocalizedString();
        // One char array is reused by every tick, so each reshuffle starts from the previous
        // scrambled order.
        var shuffle = shuffleText.ToCharArray();
        var timer = new TweenCallback(() =>
        {
            // Swaps position i with a random earlier position from 1 up, so only indices 1 to
            // Length-2 move. For a 7-letter word, i runs from 1 to 5 and indices 0 and 6 never
            // change. Words of two letters or fewer are shown unchanged.
            for (int i = 1, l = shuffleText.Length - 1; i < l; i++)
            {
                int to = Random.Range(1, i);
                var temp = shuffle[i];
                shuffle[i] = shuffle[to];
                shuffle[to] = temp;
            }

            text.text = new string(shuffle);
        });
        // Runs once at once, so the text is already scrambled while it scales in, before the
        // looping sequence's first tick.
        timer();
        text.color = Color.white;
        text.transform.position = Vector3.zero;
        text.transform.localScale = Vector3.zero;
        // Each loop is the callback plus a 0.05s wait, so five loops give five reshuffles over
        // 0.25s.
        var anim = DOTween.Sequence().AppendCallback(timer)
            .AppendInterval(0.05f).SetLoops(5);
        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack))
                .Append(anim)
                .AppendCallback(() => { text.text = shuffleText; })
                .AppendInterval(0.2f)
                .Append(text.transform.DOMoveY(1f, 0.3f))
                .Append(text.transform.DOScale(0f, 0.3f).SetEase(Ease.InSine))
                .AppendCallback(() => { callback?.Invoke(); });
    }

    /// <summary>
    /// Pops the text from zero to 1.25 over 1.2s (OutBack), then scales it to zero in 0.3s and
    /// calls callback at 1.5s. A separate tween waits 0.2s and moves the text up to y=9.5 over
    /// 1.4s, ending at 1.6s, after the returned sequence.
    /// </summary>
    public Sequence PlayScaleUpAnimation(string textKey, UnityAction callback)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = Vector3.zero;
        text.transform.localScale = Vector2.zero;
        text.color = Color.white;
        text.text = textKey.LocalizedString();
        DOTween.Sequence()
            .AppendInterval(0.2f)
            .Append(text.transform.DOMoveY(9.5f, 1.4f));
        // callback is invoked without a null check, so it must be non-null here, including when
        // reached through PlayComboAnimation.
        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1.25f, 1.2f).SetEase(Ease.OutBack))
                .Append(text.transform.DOScale(0f, 0.3f).SetEase(Ease.InSine)
                )
                .AppendCallback(() => { callback(); });
    }

    /// <summary>
    /// Block: the enemy-colored text scales in over 0.3s at the origin and holds for 0.5s. It then
    /// sinks to y=-2.5 while fading over 1s, and the label is destroyed.
    /// </summary>
    public Sequence PlayBlockAnimation(string textKey)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = Vector3.zero;
        text.transform.localScale = Vector2.zero;
        text.color = enemyColor;
        text.text = textKey.LocalizedString();
        return
            DOTween.Sequence()
                .Append(text.transform.DOScale(1f, 0.3f)
                )
                .AppendInterval(0.5f)
                .Append(text.transform.DOMoveY(-2.5f, 1f)
                )
                .Join(text.DOFade(0f, 1f))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Shows str as given, without localization. After delay it scales in, holds for 0.75s, then
    /// rises to y=2.5 while fading, and the label is destroyed.
    /// </summary>
    public Sequence PlayAnimation(string str, float delay = 0f)
    {
        bg.gameObject.SetActive(false);
        text.transform.position = Vector3.zero;
        text.transform.localScale = Vector2.zero;
        text.color = Color.white;
        text.text = str;
        return
            DOTween.Sequence()
                .AppendInterval(delay)
                .Append(text.transform.DOScale(1f, 0.3f)
                )
                .AppendInterval(0.75f)
                .Append(text.transform.DOMoveY(2.5f, 1f)
                )
                .Join(text.DOFade(0f, 1f))
                .AppendCallback(() => { Destroy(gameObject); });
    }

    /// <summary>
    /// Places yellowTextColor text at the given position; color only tints the background, and
    /// Color.clear skips the background. After delay the text scales in over 0.3s and holds for
    /// 0.75s. It then rises by yOffset from position.y while fading over 1s and calls callback; the
    /// label is not destroyed.
    /// </summary>
    public Sequence PlayAnimation(string textKey, Color color, Vector3 position, float yOffset,
        UnityAction callback, float delay = 0f)
    {
        text.transform.position = position;
        text.transform.localScale = Vector2.zero;
        text.color = yellowTextColor;
        text.text = textKey.LocalizedString();
        text.fontSize = 13f;

        // Colors compare by value, so only exactly (0,0,0,0) counts as no background.
        if (color != Color.clear)
        {
            color.a = 0;
            bg.gameObject.SetActive(true);
            
            bg.material.SetFloat(shaderProperyID, 0);
            bg.material.color = color;
            // The background uses the same delay and the same 0.3s, 0.75s and 1s steps as the
            // text, so both finish together at delay+2.05s. This fade runs outside the returned
            // sequence.
            DOTween.Sequence()
                .AppendInterval(delay)
                .Append(bg.material.DOFade(0.6f, 0.3f))
                .AppendInterval(0.75f).Append(bg.material.DOFade(0f, 1f));
        }


        return
            DOTween.Sequence()
                .AppendInterval(delay)
                .Append(text.transform.DOScale(1f, 0.3f))
                .AppendInterval(0.75f)
                .Append(text.transform.DOMoveY(position.y + yOffset, 1f))
                .Join(text.DOFade(0f, 1f))
                .AppendCallback(() => { callback?.Invoke(); });
    }

    /// <summary>
    /// Boss and dragon warning with a background. The text and the background run as two sequences
    /// of equal length, 2.5s each, and only the background one is returned.
    /// </summary>
    public Sequence PlayDragonAheadAnimation(string textKey, Color color, UnityAction callback)
    {
        text.transform.position = new Vector3(0, 3, 0);
        text.transform.localScale = Vector2.zero;
        text.color = Game.Style.Colors.Yellow;
        text.text = textKey.LocalizedString();
        text.fontSize = 20;

        var bla = GameManager.FloatingLabelManager.GetComponent<ScaleOutLabelAnimation>();
        bla.FloatingLabel = this;
        bla.scale = 0.1f;
        bla.startColor = Game.Style.Colors.Yellow;
        bla.endColor = Color.white;
        bla.Setup();

        // Pop: the text grows to 1.2 and then settles back to 1, 0.5s in total.
        var pls = DOTween.Sequence()
            .Append(text.transform.DOScale(1.2f, 0.3f).SetEase(Ease.OutCubic))
            .Append(text.transform.DOScale(1f, 0.2f).SetEase(Ease.InCubic)
            );

        // One pulse drives progress from 0 to 1 in 0.3s and back from 1 to 0 in 0.3s, ending at
        // rest. It is looped twice below, for 1.2s.
        var plo = DOTween.Sequence().
            Append(DOTween.To(() => 0f, (t) =>
                {
                    bla.t = t;
                    UpdateText(bla);
                }, 1f, 0.3f)
                .SetEase(Ease.OutQuad)
            ).Append(DOTween.To(() => 1f, (t) =>
                {
                    bla.t = t;
                    UpdateText(bla);
                }, 0f, 0.3f)
                .SetEase(Ease.InQuad)
            );

        // Text timeline: a 0.2s wait, the 0.5s pop joined with the rise to y=5, 0.2s, the 1.2s of
        // pulses, 0.1s and a 0.3s scale-out, 2.5s in total.
        DOTween.Sequence()
            .AppendInterval(0.2f)
            .Append(pls)
            .Join(text.transform.DOMoveY(5f, 0.5f).SetEase(Ease.OutQuart)
            )
            .AppendInterval(0.2f)
            .Append(plo.SetLoops(2))
            .AppendInterval(0.1f)
            .Append(text.transform.DOScale(0, 0.3f).SetEase(Ease.InBack));

        bg.gameObject.SetActive(true);

        // Progress starts at 1, sweeps to 0 in 0.8s, holds for 1.2s and returns to 1 in 0.5s. That
        // is 2.5s, so callback fires as the text finishes scaling out. SetFloat by ID and DOFloat
        // by name address the same property.
        bg.material.SetFloat(shaderProperyID, 1);
        bg.material.color = color;
        return
            DOTween.Sequence()
                .Append(bg.material.DOFloat(0f, shaderColorProperty, 0.8f))
                .AppendInterval(1.2f)
                .Append(bg.material.DOFloat(1f, shaderColorProperty, 0.5f))
                .SetEase(Ease.Linear)
                .AppendCallback(() => { callback?.Invoke(); });
    }

    /// <summary>
    /// General message: reactivates the object and shows the raw message at y=5.5, with word wrap
    /// as asked. It fades in and grows from 0.8 to 1 over 0.2s while drifting to y=6 over 3s, then
    /// fades out over 1.5s. At 4.5s OnComplete deactivates the object instead of destroying it.
    /// </summary>
    public Sequence PlayFloatAnimation(string message, bool wrapText = true)
    {
        bg.gameObject.SetActive(false);
        gameObject.SetActive(true);

        text.transform.position = new Vector3(0f, 5.5f, 0f);
        text.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        text.color = new Color(1, 1, 1, 0);
        text.text = message;
        text.enableWordWrapping = wrapText;
        text.fontSize = 7;
        return
            DOTween.Sequence()
                .Append(text.transform.DOMoveY(6f, 3f).SetEase(Ease.OutCubic))
                .Join(text.DOFade(1, 0.2f))
                .Join(text.transform.DOScale(1f, 0.2f))
                .Append(text.DOFade(0, 1.5f)).OnComplete(() => gameObject.SetActive(false));
    }

    /// <summary>
    /// Forces TextMeshPro to rebuild the mesh for the current text now, then snapshots the vertex
    /// positions as the rest pose and takes the mesh colors for editing. UpdateText refills
    /// vertOrigin only when it is null or empty, so otherwise this snapshot stays the base for
    /// later offsets.
    /// </summary>
    public void Reload()
    {
        text.ForceMeshUpdate();
        vertOrigin = text.mesh.vertices;
        colors = text.mesh.colors32;
    }

    /// <summary>
    /// Redraws the label for one progress step. It regenerates the mesh, lets the animation edit
    /// each visible character through the helpers below, then pushes vertNew and colors to the
    /// mesh. The Play tweens call it on every update.
    /// </summary>
    public void UpdateText(TextMeshProAnimation animation)
    {
        // The component is shared, so it writes into the arrays of the label being drawn.
        animation.FloatingLabel = this;
        // Regenerates the mesh and text info from the current text, so characterInfo and
        // vertexCount match what is shown at this step.
        text.ForceMeshUpdate();
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        // When there is no snapshot yet, one is taken now. With empty text the mesh has no
        // vertices, so the method returns without drawing.
        if (vertOrigin == null || vertOrigin.Length == 0)
        {
            if (text.mesh.vertices.Length == 0)
            {
                return;
            }

            vertOrigin = text.mesh.vertices;
            colors = text.mesh.colors32;
        }

        // For example, 5 visible characters need 20 vertices. The buffer is kept while that count
        // holds and replaced when a text change alters the vertex count.
        if (vertNew == null || vertNew.Length != text.mesh.vertexCount)
        {
            vertNew = new Vector3[text.mesh.vertexCount];
        }

        // Each visible character is a quad of four vertices starting at its vertexIndex; a
        // character with vertexIndex 12 owns entries 12 to 15.
        var totalChars = text.textInfo.characterCount;
        for (int i = 0; i < totalChars; i++)
        {
            var charInfo = text.textInfo.characterInfo[i];

            // Invisible characters such as spaces are skipped, and their slots in vertNew keep
            // whatever they held before.
            if (!charInfo.isVisible)
            {
                continue;
            }

            var vertexIndex = charInfo.vertexIndex;
            animation.CharacterAnimation(i, vertexIndex);
        }

        // Both buffers go to the mesh only after every character has been processed, so all edits
        // of a step appear together.
        text.mesh.vertices = vertNew;
        text.mesh.colors32 = colors;
    }

    /// <summary>
    /// Moves one character's four corners by offset. With stackEffect false the base is the rest
    /// pose, so the offset is absolute. With true it adds to what an earlier call wrote into
    /// vertNew, so effects combine. For example, offset (0,0.5,0) at vertexIndex 8 lifts entries 8
    /// to 11 by 0.5.
    /// </summary>
    public void SetCharPosition(int vertexIndex, Vector3 offset, bool stackEffect = false)
    {
        stackedArray = stackEffect ? vertNew : vertOrigin;
        vertNew[vertexIndex] = stackedArray[vertexIndex] + offset;
        vertNew[vertexIndex + 1] = stackedArray[vertexIndex + 1] + offset;
        vertNew[vertexIndex + 2] = stackedArray[vertexIndex + 2] + offset;
        vertNew[vertexIndex + 3] = stackedArray[vertexIndex + 3] + offset;
    }

    /// <summary>
    /// Centre of a character's rest quad, the mean of its four corners; corners (0,0), (0,1), (1,1)
    /// and (1,0) give (0.5,0.5). It always reads the rest pose, even after offsets.
    /// </summary>
    public Vector3 GetCharCenter(int vertexIndex)
    {
        return (vertOrigin[vertexIndex] + vertOrigin[vertexIndex + 1] + vertOrigin[vertexIndex + 2] +
                vertOrigin[vertexIndex + 3]) * 0.25f;
    }

    /// <summary>
    /// Pushes each corner away from pivot by the fixed distance scale along the corner's direction
    /// from pivot, and a negative scale pulls it inward. It adds length rather than multiplying: a
    /// corner at pivot+(1,1,0) with scale 0.25 moves about 0.18 on x and y. A corner exactly on
    /// pivot has a zero direction and stays put.
    /// </summary>
    public void ScaleChar(int vertexIndex, Vector3 pivot, float scale, bool stackEffect = false)
    {
        stackedArray = stackEffect ? vertNew : vertOrigin;
        var dest = vertexIndex + 4;
        for (; vertexIndex < dest; vertexIndex++)
        {
            vertNew[vertexIndex] = stackedArray[vertexIndex] + (stackedArray[vertexIndex] - pivot).normalized * scale;
        }
    }

    /// <summary>
    /// Gives all four corners of one character the same color in colors; it reaches the mesh at the
    /// end of UpdateText.
    /// </summary>
    public void SetCharColor(int vertexIndex, Color color)
    {
        colors[vertexIndex] = color;
        colors[vertexIndex + 1] = color;
        colors[vertexIndex + 2] = color;
        colors[vertexIndex + 3] = color;
    }
}

/*
 * Animates a shared material and plays a particle effect while this special stone is selected;
 * activating it does nothing. A static count of enabled instances means the first enable starts an
 * endless tween on ColorStoneMaterial and the last disable resets it, so one tween serves all
 * instances.
 */
using DG.Tweening;
using Game.Container;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Stone))]
public class ColorStone : SpecialStone
{
    #region STATIC
    
    /// <summary>
    /// Counts enabled color stones across all instances. OnEnableStone and OnDisable must stay
    /// paired, because the tween starts only when the count reaches 1 and resets only when it
    /// returns to 0.
    /// </summary>
    private static int ColorStoneCount = 0;

    #endregion

    public SpriteRenderer stoneSpriteRenderer;
    public ParticleSystem stonePS;
    
    public void OnDisable()
    {
        ColorStoneCount--;

        if (ColorStoneCount != 0)
        {
            return;
        }

        Material mat = GameManager.GetContent.GetMaterial("ColorStoneMaterial");
        mat.SetVector("_HSBCVec", new Vector4(0f, 0.5f, 0.5f, 0.5f));
        DOTween.Kill(mat);
    }

    public override BOFlags GetFlags()
    {
        return BOFlags.Special | BOFlags.Selectable | BOFlags.CanFall;
    }

    public override BOFlags1 GetFlags1()
    {
        return BOFlags1.DoNotShuffle;
    }

    protected override void OnEnableStone()
    {
        ColorStoneCount++;
        if ( ColorStoneCount != 1 )
        {
            return;
        }
        Material mat = GameManager.GetContent.GetMaterial("ColorStoneMaterial");
        mat.DOVector(new Vector4(1, 0.5f, 0.5f, 0.5f), "_HSBCVec", 3f)
            .SetEase(Ease.Linear)
            .SetId(mat)
            .SetLoops(-1);
    }
    
    protected override IEnumerator OnSelected()
    {
        stonePS.Play();
        yield break;
    }

    protected override void OnDeselected()
    {
        stonePS.Stop();
    }

    protected override void Activate(IntPosition pos, int selectedIndex = -1)
    {
        
    }

    public override void Preview(IntPosition pos)
    {
        
    }

    public override void ActivateLabel()
    {
        
    }
}

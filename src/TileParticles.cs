/*
 * Animates a bomb clearing tiles. Line bombs send two sprites outward along one axis and fade
 * them, and around bombs fade a ring sprite and play its particles. Each public method returns a
 * wait sequence, or null when the direction does not match.
 */
using UnityEngine;
using DG.Tweening;

public class TileParticles : MonoBehaviour {


    public SpriteRenderer right;
    public SpriteRenderer left;
    public SpriteRenderer aroundBomb;
    ParticleSystem aroundBombPS;

    public float distance = 1.6f;
    public float time = 0.4f;
    public float fadeTime = 0.5f;
    public Ease moveCurve = Ease.Linear;
    public Ease fadeCurve = Ease.InSine;

    void Awake () {

        // Expects the ring sprite's first child to hold the particle system, so Awake must run
        // before AnimateAroundBomb.
        aroundBombPS = aroundBomb.transform.GetChild(0).GetComponent<ParticleSystem>();
    }

    public Sequence AnimateLineBomb(Color c, BombDirection direction, int positiveDirection, int negativeDirection )
    {
        if (direction == BombDirection.Around) return null;

        Vector2 direction1;
        Vector2 direction2;

        if (direction == BombDirection.Horizontal)
        {
            direction1 = Vector2.right;
            direction2 = Vector2.left;
        }
        else
        {
            direction1 = Vector2.up;
            direction2 = Vector2.down;
        }

        
        // The returned wait covers the longer arm. For example, 3 tiles right and 1 left gives 0.4
        // * 3 + 3 = 4.2 seconds with the defaults.
        int maxDistance = Mathf.Max(positiveDirection, negativeDirection);


        // Zero-length arms are skipped. Offset and duration both scale with the tile count, so
        // each tile takes the same time.
        if(positiveDirection > 0)
        LineAnimation(c, right, positiveDirection , direction1*distance * positiveDirection);
        if(negativeDirection > 0)
        LineAnimation(c, left, negativeDirection , direction2 * distance * negativeDirection);


        return DOTween.Sequence().AppendInterval(time * maxDistance + 3f);
    }
    
    void LineAnimation(Color c, SpriteRenderer sr, int steps, Vector3 offset)
    {
        // Resets the position, starts halfway between the colour and white, then moves out over
        // time * steps seconds and fades to the transparent base colour.
        sr.transform.localPosition = Vector3.zero;
        sr.color = Color.Lerp(c, Color.white,0.5f);

        var endColor = c;
        endColor.a = 0;
        
        
        sr.gameObject.SetActive(true);
        
        
        // This sequence is not returned, so callers time the effect through AnimateLineBomb's
        // interval.
        DOTween.Sequence()
            .Append(sr.transform.DOLocalMove(offset,time * steps ).SetEase(moveCurve) )
            .Append(sr.DOColor(endColor, fadeTime).SetEase(fadeCurve) )
            .AppendInterval(3f);
    }

    public Sequence AnimateAroundBomb(Color c, BombDirection direction)
    {
        if (direction != BombDirection.Around) return null;

        aroundBomb.gameObject.SetActive(true);
        aroundBomb.color = Color.Lerp(c, Color.white, 0.5f);
        aroundBombPS.Play();


        return DOTween.Sequence()
            .Append(aroundBomb.DOFade(0,0.75f ).SetEase(fadeCurve) )
            .AppendInterval(2.5f);
    }


	
}

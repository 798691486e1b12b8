/*
 * Spawns pooled coins that hop in a shrinking series of jumps to a random point in a rectangle
 * around the spawner and then fly to destination. Awake builds a pool of 10 prefab instances under
 * this transform and precomputes the middle scale. Each Spawn call builds and returns a DOTween
 * sequence. The coin stays hidden until the sequence's first callback and goes back to the pool
 * when the sequence ends.
 */
using DG.Tweening;
using UnityEngine;

public class LootSpawner : MonoBehaviour
{
    [Header("References")]
    public GameObject coinPrefab;
    public Sprite coinSprite, GemSprite;

    [Header("Spawn Parameters")]
    public float xRange;
    public float yRange;
    public float zDistance;
    public Vector2 scaleRange;

    public float jumpPower;
    public int numJumps;
    public float duration;

    /// <summary>
    /// Ratio of each jump to the one before it, applied to distance, height and time.
    /// </summary>
    [Range(.1f, 1f)]
    public float jumpPercentage;

    public float delay;

    public Transform destination;
    public float moveDuration;

    public Ease moveEasing;

    private PoolSystem<Transform> lootPool;
    private float defaultScale;
    private Vector3 scaleVector;

    #region Unity methods

    public void Awake()
    {
        lootPool = new PoolSystem<Transform>(coinPrefab.transform, 10, transform);

        // Midpoint of scaleRange, e.g. (0.5, 1.5) gives 1.
        defaultScale = (scaleRange.x + scaleRange.y) * 0.5f;
        scaleVector = Vector3.one * defaultScale;
    }

    #endregion

    #region Public methods

    public Sequence Spawn()
    {
        float ySum = 0f;
        float currentF = 1f;
        
        var coin = lootPool.Get();
        coin.localScale = scaleVector;
        coin.localPosition = Vector3.zero;
        coin.localRotation = Quaternion.identity;
        coin.gameObject.SetActive(false);

        Vector3 endPosition = new Vector3(UnityEngine.Random.Range(-xRange, xRange ), UnityEngine.Random.Range( -yRange, yRange ));
        // Maps y to 0 at the bottom edge and 1 at the top, so higher end points get a larger z and
        // a scale nearer scaleRange.y.
        float normalizedY = (endPosition.y + yRange) / (2f * yRange);
        endPosition.z = Mathf.Lerp(-zDistance, zDistance, normalizedY);
        float scale = Mathf.Lerp(scaleRange.x, scaleRange.y, normalizedY);

        Vector3 parabolicVector = destination.position-endPosition;
        // Angle in degrees from the end point to the destination. Subtracting 90 turns the coin's
        // up axis, rather than its right axis, toward the destination.
        float rotation = Mathf.Atan2(parabolicVector.y, parabolicVector.x) * Mathf.Rad2Deg-90f;

        // Distance of the end point (z included) divided by the rectangle's full diagonal, so
        // farther landings get higher jumps and longer durations.
        float timeScale = endPosition.magnitude/Mathf.Sqrt( 4f*xRange * xRange + 4f*yRange * yRange);
        float power = jumpPower*timeScale;
        timeScale *= duration;

        // Geometric sum of the jump shares, e.g. 3 jumps at 0.5 give 1 + 0.5 + 0.25 = 1.75. The
        // first jump's share is then 1/1.75 ≈ 0.571, and ySum restarts as the running fraction
        // covered.
        for(int i = 0; i < numJumps; i++)
        {
            ySum += currentF;
            currentF *= jumpPercentage;
        }
        currentF = 1f / ySum;
        ySum = currentF;

        var sequence = DOTween.Sequence().AppendCallback(delegate
        {
            coin.gameObject.SetActive(true);
        });
        // Shares 0.571, 0.286 and 0.143 give running fractions 0.571, 0.857 and 1.0, so the last
        // jump lands exactly on endPosition. Scale follows the same fraction.
        for(int i = 0; i < numJumps; i++)
        {
            sequence.Append(coin.DOLocalJump(endPosition*ySum,power*currentF,1,timeScale*currentF,false).SetEase(Ease.Linear))
                .Join(coin.DOScale(Mathf.Lerp(scaleVector.x,scale,ySum),timeScale*currentF).SetEase(Ease.Linear));
            currentF *= jumpPercentage;
            ySum += currentF;
        }
        // Delays the whole sequence, including the activation callback.
        sequence.SetDelay(delay);
        // The final flight uses the world position, while the jumps use local positions.
        sequence.Append(coin.DOMove(destination.position, moveDuration).SetEase(moveEasing))
            .Join(coin.DOScale(defaultScale, moveDuration).SetEase(moveEasing))
            .Join(coin.DORotate(Vector3.forward * rotation, moveDuration).SetEase(moveEasing))
            .AppendCallback(delegate
            {
                // The coin is back in the pool here, so callers should not keep its transform
                // after the sequence ends.
                lootPool.Recycle(coin);
            });
        return sequence;
    }

    #endregion
}

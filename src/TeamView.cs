/*
 * Shakes hero team cards in the grid: each card first cancels its running LeanTween tweens, then
 * either tilts to -0.5 degrees and ping-pongs a 1 degree turn about z every 0.075 s, swinging
 * between -0.5 and 0.5, or snaps back to no rotation.
 */
using UnityEngine;

public class TeamView : MonoBehaviour
{
    public GridView heroTeamGridView;

    public void SetTeamCardsShaking(bool shaking)
    {
        var memberCount = heroTeamGridView.transform.childCount;
        for (int i = 0; i < memberCount; ++i)
        {
            SetTeamCardShakingAtIndex(shaking, i);
        }
    }

    public void SetTeamCardShakingAtIndex(bool shaking, int index)
    {   
        // get card
        GameObject member = heroTeamGridView.ChildGridObjectForIndex(index);
        var rectTransform = member.transform as RectTransform;
        var rotationAxis = new Vector3(0f, 0f, 1f);

        if (LeanTween.isTweening(member))
        {
            LeanTween.cancel(member);
        }

        if (shaking)
        {
            rectTransform.rotation = Quaternion.Euler(0f, 0f, -0.5f);
            // A random start delay of up to 0.05 s keeps the cards out of step.
            LeanTween.rotateAround(member, rotationAxis, 1f, 0.075f).setDelay(Random.Range(0f, 0.05f)).setEaseInOutSine().setLoopPingPong();
        }
        else
        {
            rectTransform.rotation = Quaternion.identity;
        }
    }

    public GameObject GetCardAtIndex(int index)
    {
        return heroTeamGridView.ChildGridObjectForIndex(index);
    }
}

/// <summary>
/// Per-character animation of a FloatingLabel's text. FloatingLabel sets t and calls
/// CharacterAnimation for each visible character; the subclass writes that character's vertices
/// and colour through FloatingLabel's SetCharPosition, ScaleChar and SetCharColor. t, Setup and
/// CharacterAnimation are TMPLabelAnimation's; FinishAnimation leaves the text in its end state.
/// </summary>
public abstract class TextMeshProAnimation : TMPLabelAnimation
{
    [System.NonSerialized]
    public FloatingLabel FloatingLabel;

    public abstract void FinishAnimation();

    /// <summary>
    /// Gives the whole text one colour and pushes only the colour data.
    /// </summary>
    protected void SetTextColor(UnityEngine.Color color)
    {
        FloatingLabel.text.color = color;
        FloatingLabel.text.UpdateVertexData(TMPro.TMP_VertexDataUpdateFlags.Colors32);
    }
}

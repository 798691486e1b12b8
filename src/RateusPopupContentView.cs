/*
 * Holds label and container references for a rating popup; Present has an empty body.
 */
using UnityEngine;
using TMPro;
using Game.Model;

public class RateusPopupContentView : MonoBehaviour
{
	public LocalTextMeshUGUI _TitleLabel;
	public LocalTextMeshUGUI _DescriptionLabel;

	public CanvasGroup _StarContainer;
	public CanvasGroup _QuestionMarkContainer;

	public void Present()
	{
	}
}

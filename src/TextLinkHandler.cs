using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Simple event handler that raises an event with the ID of the link clicked in the text
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class TextLinkHandler : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI m_Label;

    public event Action<string> OnLinkClicked;

    void Awake()
    {
        m_Label = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Hit-tests the current pointer position through the main camera. It returns -1 when no
        // link is under it.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_Label, Input.mousePosition, Camera.main);

        if (linkIndex != -1) // was a link clicked?
        {
            TMP_LinkInfo linkInfo = m_Label.textInfo.linkInfo[linkIndex];
            // Listeners get the ID of the link tag. With no subscribers, nothing is raised.
            if (OnLinkClicked != null)
                OnLinkClicked(linkInfo.GetLinkID());
        }
    }
}

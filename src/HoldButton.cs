/*
 * Relays pointer presses as OnHoldChange(true) on down and OnHoldChange(false) on up; the null
 * checks skip raising when nothing subscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
 	
    public void OnPointerDown(PointerEventData eventData) {
        if(OnHoldChange != null) OnHoldChange(true);
    }
	
    public void OnPointerUp(PointerEventData eventData) {
        if(OnHoldChange != null) OnHoldChange(false);
    }

    public delegate void Hold(bool holding);
    public event Hold OnHoldChange;
}

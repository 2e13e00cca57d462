/*
 * Its empty drag and scroll handlers make this object the receiver of those events, so the events
 * stop here instead of reaching handlers on its parents.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDragBlocker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    // Prevent the camera drag by absorbing drag events
    public void OnBeginDrag(PointerEventData eventData) { }
    public void OnDrag(PointerEventData eventData) { }
    public void OnEndDrag(PointerEventData eventData) { }
    public void OnScroll(PointerEventData eventData) { }
}

/*
 * Shows a popup by passing this transform, the configured text and the offset to
 * PopupMessage.CreateGeneric.
 */
using UnityEngine;

public class CallGenericPopup : MonoBehaviour {
    [SerializeField] private string TextToPopup;
    [SerializeField] private Vector2 LocalPositionOffset;

    public void CallPopup() {
        PopupMessage.CreateGeneric(transform, TextToPopup, LocalPositionOffset);
    }
}

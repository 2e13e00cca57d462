/*
 * Changes an Image to hoverColor while the pointer is over it and puts back the colour it had when
 * the pointer entered.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ButtonInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Color hoverColor = Color.green;
    private Image image;
    private Color originalColor;

    private void Awake() {
        if (image == null) {
            image = GetComponent<Image>();
        }

        originalColor = image.color;
    }

    /// <summary>
    /// Also stores the colour, so a later pointer exit keeps it.
    /// </summary>
    public void SetColor(Color color) {
        image.color = color;
        originalColor = color;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // Read on every enter, so colour changes made between hovers are kept.
        originalColor = image.color;
        image.color = hoverColor;
    }

    public void OnPointerExit(PointerEventData eventData) {
        image.color = originalColor;
    }
}

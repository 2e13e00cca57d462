using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks before an action; confirming hides the popup and runs only the action of the last Show.
/// </summary>
public class ConfirmationPopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private Button confirmButton;

    public void Show(string message, Action onConfirm)
    {
        gameObject.SetActive(true);
        messageText.text = message;

        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            onConfirm();
        });
    }
}

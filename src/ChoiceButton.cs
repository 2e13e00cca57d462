using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the two reply buttons of a chat; each SetAction replaces the click action before it.
/// </summary>
public class ChoiceButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI label;

    public void SetText(string text)
    {
        label.text = text;
    }

    public void SetAction(Action action)
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => action());
    }
}

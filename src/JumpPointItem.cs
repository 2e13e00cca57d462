/*
 * Fills one jump-point list entry from its JumpPointData and tint color, and wires its button to
 * pass that data to the given callback. When the lock flag is set and the locator's mode flag is
 * off, the button is disabled and setup stops there. Otherwise the unlocked flag decides between a
 * live button and a visible cover.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class JumpPointItem : MonoBehaviour
{
    [SerializeField] private Image backgroundImage;
    [SerializeField] private TextMeshProUGUI Name;
    [SerializeField] private TextMeshProUGUI Date;
    [SerializeField] private TextMeshProUGUI FirstMessage;
    [SerializeField] private Button button;
    [SerializeField] private GameObject patreonLock;
    [SerializeField] private GameObject cover;

    private JumpPointData data;

    public void Initialize(JumpPointData jp, bool patreonLocked, System.Action<JumpPointData> onClick, Color NodeColor)
    {
        data = jp;

        Name.text = CapitalizeFirstLetter(data.chatId);
        Date.text = data.timeLabel;

        FirstMessage.text = ChatHandler.FixRedactedUnityProblemsWithText(data.firstMessage);
        backgroundImage.color = NodeColor;

        if (patreonLocked && !ServerLocator.Instance.PatreonMode)
        {
            ApplyPatreonLocked();
            return;
        }

        if (data.unlocked)
        {
            // Clearing first keeps a re-initialized item from firing several callbacks per click.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => onClick(data));
            cover.SetActive(false);
        }
        else
        {
            cover.SetActive(true);
        }
    }

    private string CapitalizeFirstLetter(string str)
    {
        if (string.IsNullOrEmpty(str))
            return str;

        // Only the first character changes, e.g. lobby becomes Lobby.
        return char.ToUpper(str[0]) + str.Substring(1);
    }

    private void ApplyPatreonLocked()
    {
        button.interactable = false;
    }
}

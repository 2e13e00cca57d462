/*
 * Builds sliding notification banners for chat messages, contact alerts, time skips and endings,
 * plus small floating text labels. Each static Create method instantiates its prefab from
 * ServerLocator, and the matching private setup fills in the texts, plays a sound and starts an
 * animation coroutine. The banner coroutine registers the banner as ServerLocator's ActivePopup,
 * slides it down, waits, slides it back up and then destroys it. Message banners replace any
 * active banner, while the other kinds return null as long as one is still showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PopupMessage : MonoBehaviour
{
    [SerializeField] private Image Pic;
    [SerializeField] private TextMeshProUGUI Name;
    [SerializeField] private TextMeshProUGUI Text;

    ChatHandler Chat;

    Coroutine PopupAppear;

    /// <summary>
    /// Canvas-local positions of the banner when it is hidden above the top and when it is fully
    /// shown; the slide covers the 115 units between them.
    /// </summary>
    Vector2 StartPoint = new Vector2(0, 500);
    Vector2 EndPoint = new Vector2(0, 385);

    /// <summary>
    /// Unlike the other factories, this one never checks ActivePopup, because the new banner's
    /// coroutine removes whatever banner is active.
    /// </summary>
    public static PopupMessage Create(ChatHandler _chat, Sprite _pic, string _name, string _text)
    {
        Vector2 spawnPos = new Vector2(0, 500);
        // SetParent with false keeps local values, so the world position is set again after
        // parenting, and the setup method then moves the banner to StartPoint in local space.
        Transform PopupMessageTransform = Instantiate(ServerLocator.Instance.PopupMessagePrefab, spawnPos, Quaternion.identity);
        PopupMessageTransform.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        PopupMessageTransform.position = spawnPos;

        PopupMessage pm = PopupMessageTransform.GetComponent<PopupMessage>();
        pm.SetupPopup(_chat, _pic, _name, _text);

        return pm;
    }

    public static PopupMessage CreateAlert(ChatHandler _chat, Sprite _pic, string _name)
    {
        // Unity's object equality makes a destroyed banner compare equal to null, so only a banner
        // still on screen blocks a new one here.
        if (ServerLocator.Instance.ActivePopup != null)
        {
            return null;
        }
           
        Vector2 spawnPos = new Vector2(0, 500);
        Transform PopupMessageTransform = Instantiate(ServerLocator.Instance.PopupAlertPrefab, spawnPos, Quaternion.identity);
        PopupMessageTransform.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        PopupMessageTransform.position = spawnPos;

        PopupMessage pm = PopupMessageTransform.GetComponent<PopupMessage>();
        pm.SetupAlert(_chat, _pic, _name);

        return pm;
    }

    /// <summary>
    /// The label is parented to the sender and placed at the given local offset. It never becomes
    /// ActivePopup, so it neither replaces a banner nor is replaced by one.
    /// </summary>
    public static PopupMessage CreateGeneric(Transform _sender, string _text, Vector2 _localPosOffset)
    {
        if (ServerLocator.Instance.ActivePopup != null)
        {
            return null;
        }
        Transform popupMessageTransform = Instantiate(ServerLocator.Instance.PopupGenericPrefab, _sender.localPosition, Quaternion.identity);
        popupMessageTransform.SetParent(_sender, false);
        popupMessageTransform.localPosition = _localPosOffset;

        PopupMessage pm = popupMessageTransform.GetComponent<PopupMessage>();
        pm.SetupGeneric(_text);

        return pm;
    }

    public static PopupMessage CreateTimeSkip(string _text)
    {
        if (ServerLocator.Instance.ActivePopup != null)
        {
            return null;
        }

        Vector2 spawnPos = new Vector2(0, 500);
        Transform PopupMessageTransform = Instantiate(ServerLocator.Instance.PopupTimeSkipPrefab, spawnPos, Quaternion.identity);
        PopupMessageTransform.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        PopupMessageTransform.position = spawnPos;

        PopupMessage pm = PopupMessageTransform.GetComponent<PopupMessage>();
        pm.SetupTimeSkip(_text);

        return pm;
    }

    public static PopupMessage CreateEnding(Sprite _img, string _text)
    {
        if (ServerLocator.Instance.ActivePopup != null)
        {
            return null;
        }

        Vector2 spawnPos = new Vector2(0, 500);
        Transform PopupMessageTransform = Instantiate(ServerLocator.Instance.PopupEndingPrefab, spawnPos, Quaternion.identity);
        PopupMessageTransform.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        PopupMessageTransform.position = spawnPos;

        PopupMessage pm = PopupMessageTransform.GetComponent<PopupMessage>();
        pm.SetupEnding(_img, _text);

        return pm;
    }

    private void SetupEnding(Sprite _pic, string _text)
    {
        Pic.sprite = _pic;
        Name.text = _text;

        transform.localPosition = StartPoint;

        ServerLocator.Instance.AudioManager.Play("alert", 1f);

        PopupAppear = StartCoroutine(PopupAppearC());
    }

    private void SetupPopup(ChatHandler _chat, Sprite _pic, string _name, string _text)
    {
        Pic.sprite = _pic;
        Name.text = _name;
        Text.text = _text;

        Chat = _chat;

        transform.localPosition = StartPoint;

        ServerLocator.Instance.AudioManager.Play("popup", 1f);

        PopupAppear = StartCoroutine(PopupAppearC());
    }

    private void SetupAlert(ChatHandler _chat, Sprite _pic, string _name)
    {
        Pic.sprite = _pic;
        Name.text = "Contact " + _name;

        Chat = _chat;

        transform.localPosition = StartPoint;

        ServerLocator.Instance.AudioManager.Play("alert", 1f);

        PopupAppear = StartCoroutine(PopupAppearC());
    }

    private void SetupGeneric(string _text)
    {
        Text.text = _text;

        StartCoroutine(GenericPopupAppearC());
    }

    private void SetupTimeSkip(string _text)
    {
        Text.text = _text;

        PopupAppear = StartCoroutine(PopupAppearC());
    }

    /// <summary>
    /// A click switches the phone to the banner's chat, but only when that chat is active in the
    /// hierarchy. It resets menu toggle 0, hides the visible chat, leaves full-screen photo view
    /// and the lock screen if either is showing, opens the chat and removes the banner.
    /// </summary>
    public void OnClick()
    {
        if (Chat.gameObject.activeInHierarchy)
        {
            ServerLocator.Instance.HPManager.SetMenuToggleOn(0);
            ServerLocator.Instance.ChatManager.HideVisibleChat();

            var fullScreen = ServerLocator.Instance.FullScreenOverlay;
            if (fullScreen.activeInHierarchy)
            {
                fullScreen.GetComponent<FullScreenPhoto>().ExitFullScreen();
            }

            var lockScreen = ServerLocator.Instance.LockScreen;
            if (lockScreen.gameObject.activeInHierarchy)
            {
                lockScreen.UnlockScreen();
            }
            ServerLocator.Instance.ChatManager.ChangeVisibleChat(Chat.ChatId);
            RemovePopup();

        }
    }

    public void RemovePopup()
    {
        // Stops the slide so it takes no further steps while the object waits for its deferred
        // destruction at the end of the frame.
        StopCoroutine(PopupAppear);
        Destroy(gameObject);
    }


    IEnumerator PopupAppearC()
    {
        // StartCoroutine runs this part synchronously up to the first yield, so the old banner is
        // removed and this one registered before the setup method returns.
        if (ServerLocator.Instance.ActivePopup != null)
        {
            ServerLocator.Instance.ActivePopup.RemovePopup();
            ServerLocator.Instance.ActivePopup = this;
        }
        else
        {
            ServerLocator.Instance.ActivePopup = this;
        }

        Vector2 currentPosition = StartPoint;
        // Moves 5 units per step from y 500 to y 385, which takes 23 steps. Each wait lasts at
        // least 0.01 seconds and at least one frame, so the slide takes about 0.23 seconds, or
        // longer at low frame rates.
        while (currentPosition.y > EndPoint.y)
        {
            yield return new WaitForSeconds(0.01f);
            currentPosition.y -= 5f;
            transform.localPosition = currentPosition;
        }
        transform.localPosition = EndPoint;

        // The banner stays fully shown for 2.3 seconds before sliding back up the same way.
        yield return new WaitForSeconds(2.3f);

        currentPosition = EndPoint;
        while (currentPosition.y < StartPoint.y)
        {
            yield return new WaitForSeconds(0.01f);
            currentPosition.y += 5f;
            transform.localPosition = currentPosition;
        }

        Destroy(gameObject);
    }

    IEnumerator GenericPopupAppearC()
    {
        float step = 0.02f;
        Vector2 currentPosition = transform.position;
        Color currentColor = Text.color;

        // Each of the thirty steps moves the label down 1 unit and lowers its alpha by 0.02. After
        // roughly 0.6 seconds of waits it ends 30 units lower with alpha reduced by 0.6, and is
        // then destroyed.
        for (int i = 0; i < 30; i++) 
        {
            currentPosition.y -= 1;
            transform.position = currentPosition;

            currentColor.a -= step;
            Text.color = currentColor;
            yield return new WaitForSeconds(step);

        }
        Destroy(gameObject);
    }
}

/*
 * Opens and closes a UI window by scaling it between StartingScale and full size, one ScaleStep
 * per fixed update, and keeps an optional Toggle in step without raising its change events.
 * Closing either deactivates the GameObject or, when HideInsteadOfDisabling is set, shrinks it and
 * moves it to IdleChatPosition while it stays active. CallbackFromMenu stores another menu that
 * ToggleOffWithCallback switches on in place of closing normally. Closing a window that carries a
 * ChatHandler also informs that handler and the chat manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AppAnimation : MonoBehaviour {
    private Vector2 StartingScale = new Vector2(0.3f, 0.3f);
    private Vector2 ScaleStep = new Vector2(0.15f, 0.15f);

    private Vector2 IdleChatPosition = new Vector2(700f, 0f);

    [SerializeField] private bool HideInsteadOfDisabling;
    [SerializeField] private Toggle toggle;
    private AppAnimation menuToCallBack;

    public void EnableAnimation() {
        // The Toggle is changed without notifying, so listeners bound to it are not invoked a
        // second time by opening the window.
        if (toggle != null && !toggle.isOn) {
            toggle.SetIsOnWithoutNotify(true);
        }
        // Coroutines need an active GameObject, so this works only for active windows, including
        // hidden ones. A shrink still running is stopped so it cannot close the window again.
        StopAllCoroutines();
        StartCoroutine(EnableAnimationC());
    }

    public void EnableNoAnimation() {
        if (toggle != null && !toggle.isOn) {
            toggle.SetIsOnWithoutNotify(true);
        }
        // Opens at once at full size and the centre position, without starting any coroutine.
        transform.localScale = Vector2.one;
        transform.localPosition = Vector2.zero;
    }

    private IEnumerator EnableAnimationC() {
        transform.localPosition = Vector2.zero;
        transform.localScale = StartingScale;

        Vector2 currentScale = StartingScale;
        // From 0.3 the scale goes 0.45, 0.6, 0.75, 0.9, then about 1.05 and the loop ends, so
        // there are five fixed steps.
        while (currentScale.x < 1f) {
            yield return new WaitForFixedUpdate();
            currentScale += ScaleStep;
            transform.localScale = currentScale;
        }
        // Snaps to exactly one, because the last step overshoots.
        transform.localScale = Vector2.one;
        transform.localPosition = Vector2.zero;
    }

    public void ToggleMenu() {
        // Reads the Toggle after the user has changed it, so unlike the other methods this one
        // needs toggle to be set.
        if (toggle.isOn) {
            EnableAnimation();
        } else {
            DisableAnimation();
        }
    }

    public void CallbackFromMenu(AppAnimation _menu) {
        menuToCallBack = _menu;
    }

    public void ToggleOffWithCallback() {
        // Kept before DisableAnimation, which drops the pending callback.
        AppAnimation callbackMenu = menuToCallBack;
        // The close animation plays here only when the Toggle is already off.
        if (!toggle.isOn) {
            DisableAnimation();
        }

        if (callbackMenu == null) {
            // Setting isOn directly notifies the Toggle's listeners, unlike the silent updates
            // elsewhere.
            toggle.isOn = false;
        } else {
            // Needs a Toggle on the callback menu's own GameObject.
            callbackMenu.GetComponent<Toggle>().isOn = true;
        }

        menuToCallBack = null;
    }

    public void DisableAnimation() {
        if (toggle != null && toggle.isOn) {
            toggle.SetIsOnWithoutNotify(false);
        }
        menuToCallBack = null;

        // Only windows holding a ChatHandler report being hidden.
        if (TryGetComponent<ChatHandler>(out ChatHandler chatHandler)) {
            chatHandler.OnChatHidden();
            ServerLocator.Instance.ChatManager.NotifyChatHidden(chatHandler);
        }

        if (HideInsteadOfDisabling) {
            StartCoroutine(HideAnimationC());
        } else {
            StartCoroutine(DisableAnimationC());
        }
    }

    public void DisableNoAnimation() {
        if (toggle != null && toggle.isOn) {
            toggle.SetIsOnWithoutNotify(false);
        }
        menuToCallBack = null;

        // Both branches reset to StartingScale, so the next open starts from the same size.
        if (HideInsteadOfDisabling) {
            transform.localScale = StartingScale;
            transform.localPosition = IdleChatPosition;
        } else {
            transform.localScale = StartingScale;
            gameObject.SetActive(false);
        }
    }

    private IEnumerator DisableAnimationC() {
        // Always starts from full size, whatever the current scale. It steps 0.85, 0.7, 0.55, 0.4,
        // 0.25 and stops below StartingScale.
        Vector2 currentScale = Vector2.one;
        while (currentScale.x > StartingScale.x) {
            yield return new WaitForFixedUpdate();
            currentScale -= ScaleStep;
            transform.localScale = currentScale;
        }
        gameObject.SetActive(false);
    }

    private IEnumerator HideAnimationC() {
        Vector2 currentScale = Vector2.one;
        while (currentScale.x > StartingScale.x) {
            yield return new WaitForFixedUpdate();
            currentScale -= ScaleStep;
            transform.localScale = currentScale;
        }
        // The window is moved away but stays active, so coroutines can still run on it.
        transform.localPosition = IdleChatPosition;
    }
}

/*
 * Shows a gallery item as a chat photo bubble, resizing it for horizontal pictures, and opens it
 * in the shared full-screen overlay on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatPhoto : MonoBehaviour
{
    private GalleryItemSO giso;
    public Image contentImage;

    [SerializeField]private RectTransform bubble;

    public void SetChatPhoto(GalleryItemSO _so)
    {
        // Resize image for horisontal picture
        giso = _so;
        if (_so.isHorisontal)
        {
            // Horizontal items get a fixed 500x300 frame with a 400x300 image; other items keep
            // the prefab's sizes.
            GetComponent<RectTransform>().sizeDelta = new Vector2(500, 300);
            if (bubble != null)
            {
                bubble.sizeDelta = new Vector2(400, 300);
            }
            contentImage.rectTransform.sizeDelta = new Vector2(400, 300);
        }
        contentImage.sprite = _so.sprite;
    }

    public void GoFullScreen()
    {
        ServerLocator.Instance.FullScreenOverlay.SetActive(true);
        ServerLocator.Instance.FullScreenOverlay.GetComponent<FullScreenPhoto>().GetPhoto(giso);
    }
}

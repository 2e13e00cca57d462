/*
 * One gallery thumbnail: either a real item that opens the shared full-screen viewer on click, or
 * a locked placeholder that ignores clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GalleryItem : MonoBehaviour
{
    [SerializeField] private GalleryItemSO so;
    [SerializeField] Image galleryImage;

    bool clickable = false;

    public void SetGalleryItem(GalleryItemSO _so)
    {
        so = _so;
        galleryImage.sprite = so.sprite;
        clickable = true;
    }

    public void SetLockedItem(Sprite _sprite)
    {
        galleryImage.sprite = _sprite;
        clickable = false;
        // Locked placeholders are recentred and drawn at a fixed 155 by 155 size.
        galleryImage.transform.localPosition = Vector2.zero;
        galleryImage.rectTransform.sizeDelta = new Vector2(155, 155);
    }

    public void GoFullScreen()
    {
        if (!clickable)
            return; // Ignore clicks on locked items

        // The shared overlay is activated first, then the item is passed to its FullScreenPhoto
        // component.
        ServerLocator.Instance.FullScreenOverlay.SetActive(true);
        ServerLocator.Instance.FullScreenOverlay.GetComponent<FullScreenPhoto>().GetPhoto(so);
    }
}

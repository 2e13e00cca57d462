/*
 * Full-screen viewer for a gallery photo. GetPhoto loads an item and resets rotation and scale,
 * and FlipImage toggles a 90-degree rotation with a size correction. SetWallpaper passes the
 * current item to the home page manager. Disabling the viewer destroys every child under
 * wallpaperButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenPhoto : MonoBehaviour
{
    [SerializeField]
    private Image mainPhoto;
    private GalleryItemSO giso;

    [SerializeField]
    private HomePageManager HPman;
    [SerializeField]
    private Transform wallpaperButton;

    private bool isFlipped = false;

    private float scaleFactor;

    // ----------------------------
    // Public photo interface
    // ----------------------------
    public void GetPhoto(GalleryItemSO _so)
    {
        giso = _so;
        mainPhoto.sprite = _so.sprite;

        // Adjust scaling for horizontal images
        scaleFactor = _so.isHorisontal ? 0.33f : -0.25f;

        // Reset transform & flip state
        isFlipped = false;
        mainPhoto.rectTransform.localScale = Vector3.one;
        mainPhoto.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }

    public void ExitFullScreen()
    {
        // giso is cleared, so SetWallpaper needs a new GetPhoto after the viewer closes.
        // Deactivating here also runs OnDisable.
        giso = null;
        gameObject.SetActive(false);
    }

    // ----------------------------
    // Wallpaper / Favorites
    // ----------------------------
    public void SetWallpaper()
    {
        HPman.SetWallpaper(giso);
    }

    public void FlipImage()
    {
        if (isFlipped)
        {
            mainPhoto.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            mainPhoto.rectTransform.localScale = Vector3.one;
        }
        else
        {
            mainPhoto.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            // With scaleFactor set by GetPhoto, a rotated horizontal photo is drawn at 1.33 times
            // its size and any other photo at 0.75.
            mainPhoto.rectTransform.localScale = new Vector3(1f + scaleFactor, 1f + scaleFactor, 1f + scaleFactor);
        }

        isFlipped = !isFlipped;
    }

    public void SetFavorite()
    {
    }

    // ----------------------------
    // Cleanup
    // ----------------------------
    private void OnDisable()
    {
        // Destroy all dynamically instantiated wallpaper children
        for (int i = wallpaperButton.childCount - 1; i >= 0; i--)
        {
            // Runs on every disable, including the one caused by ExitFullScreen.
            Destroy(wallpaperButton.GetChild(i).gameObject);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Disableable extended content size fitter that accepts max sizes.
/// </summary>
public class ContentSizeFitterEx : ContentSizeFitter
{
    /// <summary>
    /// The minimum size, in pixels, that this RectTransform can be scaled down to.
    /// </summary>
    public Vector2 sizeMin = new Vector2(0, 0);

    /// <summary>
    /// The maximum size, in pixels, that this RectTransform can be scaled up to.
    /// </summary>
    /// <remarks>
    /// ContentSizeFitterEx will not overwrite the actual sizeMax for this RectTransform, instead, the RectTransform will have it's width clamped with the following line of code
    /// <code>Mathf.Clamp( rectTransform.sizeDelta.x, sizeMin.x, sizeMax.x );</code>
    /// </remarks>
    public Vector2 sizeMax = new Vector2(1920, 1080);

    /// <summary>
    /// Override OnLayoutHorizontal to modify the horizontal layout to follow the min and max size values
    /// </summary>
    public override void SetLayoutHorizontal()
    {
        // First resize self according to our content size settings
        base.SetLayoutHorizontal();

        // Grab our rectTransform as a RectTransform so we can resize it.
        RectTransform r = transform as RectTransform;
        // sizeDelta equals the width only when the anchors don't stretch horizontally.
        Vector2 resultSizeDelta = r.sizeDelta;
        // Clamping runs after the base fitter, so it overrides the preferred size. For example, a
        // preferred width of 2500 with sizeMax.x of 1920 becomes 1920.
        resultSizeDelta.x = Mathf.Clamp(resultSizeDelta.x, sizeMin.x, sizeMax.x);
        r.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, resultSizeDelta.x);
    }

    /// <summary>
    /// Override OnLayoutVertical to modify the vertical layout to follow the min and max size values
    /// </summary>
    public override void SetLayoutVertical()
    {
        // First resize self according to our content size settings
        base.SetLayoutVertical();

        // Grab our rectTransform as a RectTransform so we can resize it.
        RectTransform r = transform as RectTransform;
        // sizeDelta equals the height only when the anchors don't stretch vertically.
        Vector2 resultSizeDelta = r.sizeDelta;
        // Same as the horizontal pass. For example, a preferred height of 1500 becomes 1080 with
        // the default sizeMax.
        resultSizeDelta.y = Mathf.Clamp(resultSizeDelta.y, sizeMin.y, sizeMax.y);
        r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, resultSizeDelta.y);
    }
}

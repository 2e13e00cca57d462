/*
 * Shows one flowchart node: its title, its route color, an ending icon, and a cover over nodes not
 * yet unlocked. Initialize sets everything once. A node flagged isPatreonOnly while PatreonMode is
 * off gets the lock icon and a cover tinted patreonColor instead of the normal state. Clicking an
 * unlocked node asks SMGManager to open its details for this route.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProgNodeView : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private GameObject cover;
    [SerializeField] private GameObject patreonLock;

    private ProgressNodeData data;
    private RouteDefinition route;
    private bool unlocked;
    private bool isEnding;
    [SerializeField]
    private Color patreonColor;

    private RectTransform rect;
    public string NodeId => data?.nodeId;

    public RectTransform RectTransform
    {
        get
        {
            if (rect == null) rect = GetComponent<RectTransform>();
            return rect;
        }
    }

    public void Initialize(ProgressNodeData node, FlowchartNodeLayout layout, RouteDefinition routeDefinition, bool isUnlocked)
    {
        data = node;
        route = routeDefinition;
        unlocked = isUnlocked;
        // The ending look follows the layout's isEnding flag, not the node data's own isEnding
        // field.
        isEnding = layout.isEnding;

        titleText.text = node.title;
        image.color = route.flowchartColor;
        // This runs before the lock check, so locked ending nodes still show the ending icon.
        ApplyEndingVisualIfNeeded();

        if (node.isPatreonOnly && !ServerLocator.Instance.PatreonMode)
        {
            ApplyPatreonLocked();
            return;
        }

        ApplyState();     
    }

    public void RefreshState(bool isUnlocked)
    {
        unlocked = isUnlocked;
        ApplyState();
    }

    private void ApplyState()
    {
        cover.SetActive(!unlocked);
        patreonLock.SetActive(false);
    }

    private void ApplyPatreonLocked()
    {
        patreonLock.SetActive(true);
        cover.SetActive(true);
        cover.GetComponent<Image>().color = patreonColor;
    }

    private void ApplyEndingVisualIfNeeded()
    {
        Debug.Log("EndingID:" + data.endingId);
        if (!isEnding)
            return;

        if(route == null)
            return;

        var ending = route.GetEnding(data.endingId);
        if (ending == null)
            return;

        image.color = Color.white;
        // Prefers the ending's flowchart icon and falls back to its main image; the title is
        // hidden because the icon takes its place.
        image.sprite = ending.flowchartIcon != null
            ? ending.flowchartIcon
            : ending.image;

        titleText.enabled = false;
    }

    public void OnClick()
    {
        if (!unlocked)
            return;

        ServerLocator.Instance.SMGManager.OpenNodeDetails(data, route.routeId);
    }
}

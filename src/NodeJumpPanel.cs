/*
 * Lists a progress node's jump points as clickable items and passes the chosen one to the chat
 * manager. Show stores the node and route, reads the route's flowchart color and rebuilds the
 * items. Picking an item restores that jump for the stored route, and then Hide clears everything,
 * so a selection works only between Show and Hide.
 */
using UnityEngine;

public class NodeJumpPanel : MonoBehaviour
{
    [SerializeField] private Transform contentRoot;
    [SerializeField] private JumpPointItem itemPrefab;

    private ProgressNodeData currentNode;
    private string currentRouteId;
    private Color nodesColor;

    public void Show(ProgressNodeData node, string routeId)
    {
        gameObject.SetActive(true);
        currentNode = node;
        currentRouteId = routeId;

        // Every spawned item is given this color, so it has to be read before Build runs.
        nodesColor = ServerLocator.Instance.RouteRegistry.GetRoute(currentRouteId).flowchartColor;

        Build(node);
    }

    public void Hide()
    {
        Clear();
        currentNode = null;
        currentRouteId = null;
        gameObject.SetActive(false);
    }

    private void Build(ProgressNodeData node)
    {
        Clear();

        // If node is Patreon-locked
        bool patreonLocked = node.isPatreonOnly ;

        foreach (var jp in node.jumpPoints)
        {
     
            SpawnJumpPoint(jp, patreonLocked);
            
        }
    }

    private void SpawnJumpPoint(JumpPointData jp, bool patreonLocked)
    {
        var item = Instantiate(itemPrefab, contentRoot);
        item.Initialize(jp, patreonLocked, OnJumpSelected, nodesColor);
    }

    private void OnJumpSelected(JumpPointData jp)
    {
        // currentRouteId is null before Show and after Hide, so a click arriving then only logs
        // the error.
        if (currentRouteId == null)
        {
            Debug.LogError("Route ID is absent in Node Jump Panel");
            return;
        }
        ServerLocator.Instance.ChatManager.RestoreJump(currentRouteId, jp);
        Hide();
    }

    private void Clear()
    {
        for (int i = contentRoot.childCount - 1; i >= 0; i--)
            Destroy(contentRoot.GetChild(i).gameObject);
    }
}

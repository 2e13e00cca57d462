/*
 * Runs the SMG screens for each heroine route: the card list with gallery unlock counts, the
 * gallery, the progress flowchart and the endings list. OnShow runs on enable and from LoadCards;
 * it hides every sub-screen and refreshes the cards. ShowProgressForRoute gets a layout from
 * FlowchartLayoutBuilder, spawns a ProgNodeView per node at its lane and depth, sizes the
 * container, then draws a rotated line prefab for each edge. A node click comes back through
 * OpenNodeDetails, which opens NodeJumpPanel. Unity runs Awake before OnEnable on the same object,
 * so the cached registries are ready for OnShow.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SMGManager : MonoBehaviour
{
    private RouteRegistry routeRegistry;
    private GalleryManager galleryManager;

    [Header("Screens")]
    [SerializeField] private GameObject SMGalleryGO;
    [SerializeField] private GameObject ProgScreenGO;
    [SerializeField] private GameObject EndingScreenGO;
    [SerializeField] private GameObject MainApp;

    [Header("Progress")]
    [SerializeField] private Transform progNodeContainer;
    [SerializeField] private ProgNodeView progNodePrefab;
    [SerializeField] private NodeJumpPanel nodeJumpPanel;

    [SerializeField] private Transform linePrefab;


    [Header("Endings")]
    [SerializeField] private Transform endingContainer;
    [SerializeField] private EndingItem endingItemPrefab;

    [Header("Heroine Cards")]
    [SerializeField] private List<HeroineSMGCard> HeroineCards;

    [SerializeField] private GameObject HeroineRoutePrompt;

    [SerializeField] TextMeshProUGUI GalleryUnlockCounter;

    void Awake()
    {
        routeRegistry = ServerLocator.Instance.RouteRegistry;
        galleryManager = ServerLocator.Instance.GalleryManager;
    }


    void OnEnable()
    {
        OnShow();
    }


    public void OnShow()
    {
        HideAllScreens();
        HeroineRoutePrompt.SetActive(false);
        UpdateHeroineCards();
    }

    public void LoadCards(GameObject go)
    { 
        // Every child of MainApp is switched off before go is shown, so go is the only one of them
        // left visible.
        foreach(Transform card in MainApp.transform) 
        { 
            card.gameObject.SetActive(false); 
        }
        go.SetActive(true);

        OnShow();
    }

    private void HideAllScreens()
    {
        SMGalleryGO.SetActive(false);
        ProgScreenGO.SetActive(false);
        EndingScreenGO.SetActive(false);
        nodeJumpPanel.gameObject.SetActive(false);
    }

    public void OpenHeroineGallery(string heroineId, string unlockCounter)
    {
        SMGalleryGO.SetActive(true);
        SMGalleryGO.GetComponent<AppAnimation>().EnableAnimation();

        GalleryUnlockCounter.text = unlockCounter;

        galleryManager.ShowRouteGallery(heroineId);

    }

    void UpdateHeroineCards()
    {
        foreach (var card in HeroineCards)
        {
            int totalItems = 0;
            int unlockedItems = 0;

            RouteProgressData progress = ServerLocator.Instance.RouteRegistry.GetRouteProgression(card.routeId);

            var items = ServerLocator.Instance.GalleryRegistry.GetItemsForRoute(card.routeId);

            // For example, 3 unlocked of 12 items gives the label "3/12" and a fill of 0.25; a
            // route with no items shows "0/0" and 0.
            totalItems += items.Count();
            unlockedItems += items.Count(i => progress.unlockedGalleryItems.Contains(i.FullItemId));

            float percent = totalItems > 0
                ? (float)unlockedItems / totalItems
                : 0f;

            card.SetHeroineSMGGalleryInfo(
                $"{unlockedItems}/{totalItems}",
                percent
            );
        }
    }

    #region SMG Progress

    public void ShowProgressForRoute(string routeId)
    {
        ProgScreenGO.SetActive(true);
        ProgScreenGO.GetComponent<AppAnimation>().EnableAnimation();
        // The jump panel from an earlier node is closed and the previous nodes and lines are
        // destroyed before the new flowchart is built.
        nodeJumpPanel.gameObject.SetActive(false);
        ClearProgressUI();

        var route = routeRegistry.GetRoute(routeId);
        var progress = route.progressData;

        // With no progress data or no nodes, the screen stays open but empty.
        if (progress == null || progress.nodes.Count == 0)
            return;

        var layout = FlowchartLayoutBuilder.Build(progress);


        float xSpacing = 100;
        float ySpacing = 100f;
        float yOffset = 100;
        var nodeViews = new Dictionary<string, ProgNodeView>();

        foreach (var node in layout.nodes.Values)
        {
            var nodeData = progress.nodes[node.nodeId];
            var view = SpawnProgressNode(nodeData, node, route);

            // Each lane is 100 units across and each depth 100 units down, below a 100-unit top
            // margin; lane 2 at depth 3 lands at (200, -400).
            var pos = new Vector2(
                node.lane * xSpacing,
                -node.depth * ySpacing - yOffset
            );

            view.RectTransform.anchoredPosition = pos;
            nodeViews[node.nodeId] = view;
        }

        // Sizing runs after every node is placed because it reads their final positions; lines are
        // not counted.
        FitContainerToNodes((progNodeContainer.GetComponent<RectTransform>()), nodeViews );

        foreach (var edge in layout.edges)
        {
            // An edge is drawn only when both ends have a view and a layout entry; any other edge
            // is skipped without a message.
            if (!nodeViews.TryGetValue(edge.fromNodeId, out var fromView) ||
                !nodeViews.TryGetValue(edge.toNodeId, out var toView))
                continue;


            if (!layout.nodes.TryGetValue(edge.fromNodeId, out var fromLayout) ||
                !layout.nodes.TryGetValue(edge.toNodeId, out var toLayout))
                continue;


            DrawEdge(fromLayout, toLayout, fromView.RectTransform, toView.RectTransform);
        }
    }

    /// <summary>
    /// These anchor helpers treat a node's anchoredPosition as its top-center point. Bottom points
    /// therefore subtract the full height, and side points sit half the height down.
    /// </summary>
    Vector2 GetTopCenter(RectTransform rt) =>
            rt.anchoredPosition;

    Vector2 GetBottomCenter(RectTransform rt) =>
        rt.anchoredPosition - new Vector2(0, rt.rect.height);

    Vector2 GetLeftCenter(RectTransform rt) =>
        rt.anchoredPosition - new Vector2(rt.rect.width * 0.5f, rt.rect.height * 0.5f);

    Vector2 GetRightCenter(RectTransform rt) =>
        rt.anchoredPosition + new Vector2(rt.rect.width * 0.5f, -rt.rect.height * 0.5f);

    Vector2 GetTopLeft(RectTransform rt) =>
        rt.anchoredPosition - new Vector2(rt.rect.width * 0.5f, 0);

    Vector2 GetTopRight(RectTransform rt) =>
        rt.anchoredPosition + new Vector2(rt.rect.width * 0.5f, 0);

    Vector2 GetBottomLeft(RectTransform rt) =>
        rt.anchoredPosition - new Vector2(rt.rect.width * 0.5f, rt.rect.height);

    Vector2 GetBottomRight(RectTransform rt) =>
        rt.anchoredPosition + new Vector2(rt.rect.width * 0.5f, -rt.rect.height);

    /// <summary>
    /// minY starts at 0, so the height runs from the container's top edge down to the lowest node
    /// bottom. The width spans the leftmost to the rightmost node edge, and padding is added to
    /// both. Nodes at lanes 0 and 2, 80 wide and 80 high, the lower one at y -400, give a width of
    /// 280 + 200 = 480 and a height of 480 + 200 = 680.
    /// </summary>
    public static void FitContainerToNodes(RectTransform container,Dictionary<string, ProgNodeView> nodeViews,float padding = 200f)
    {
        if (nodeViews.Count == 0)
            return;

        float minY = 0f;
        float minX = float.MaxValue;
        float maxX = float.MinValue;

        foreach (var node in nodeViews.Values)
        {
            var rt = node.RectTransform;

            Vector2 pos = rt.anchoredPosition;

            float bottomY = pos.y - rt.rect.height;
            if (bottomY < minY)
                minY = bottomY;

            float left = pos.x - rt.rect.width * 0.5f;
            float right = pos.x + rt.rect.width * 0.5f;

            if (left < minX) minX = left;
            if (right > maxX) maxX = right;
        }

        float width = (maxX - minX) + padding;
        float height = Mathf.Abs(minY) + padding;

        container.sizeDelta = new Vector2(width, height);
    }

    private void ClearProgressUI()
    {
        // Destroy takes effect at the end of the frame, so the old children still count until
        // then; the loop runs from the last index down.
        for (int i = progNodeContainer.childCount - 1; i >= 0; i--)
            Object.Destroy(progNodeContainer.GetChild(i).gameObject);
    }

    public void OpenNodeDetails(ProgressNodeData node, string routeId)
    {
        nodeJumpPanel.Show(node, routeId);
    }

    private ProgNodeView SpawnProgressNode(ProgressNodeData node, FlowchartNodeLayout layout, RouteDefinition route)
    {
        var view = Instantiate(progNodePrefab, progNodeContainer);

        // The unlock state comes from RouteProgressService, not from the node data's own
        // isUnlocked field.
        bool unlocked =
            RouteProgressService.IsNodeUnlocked(route, node.nodeId);

        view.Initialize(node, layout, route, unlocked);
        return view;
    }


    private void DrawEdge(FlowchartNodeLayout fromLayout, FlowchartNodeLayout toLayout, RectTransform fromRT, RectTransform toRT)
    {

        RectTransform line = Instantiate(linePrefab, progNodeContainer).GetComponent<RectTransform>();

        // ---- DIR ----
        Vector2 startPos, endPos;

        // Vertical (depth differs, same lane)
        if (toLayout.depth > fromLayout.depth && toLayout.lane == fromLayout.lane)
        {
            startPos = GetBottomCenter(fromRT);
            endPos = GetTopCenter(toRT);
        }
        // Horizontal (same depth)
        else if (toLayout.depth == fromLayout.depth)
        {
            // At the same depth the line joins the facing side centers, running right to left when
            // the target lies in a higher lane.
            if (toLayout.lane > fromLayout.lane)
            {
                startPos = GetRightCenter(fromRT);
                endPos = GetLeftCenter(toRT);
            }
            else
            {
                startPos = GetLeftCenter(fromRT);
                endPos = GetRightCenter(toRT);
            }
        }
        // Diagonal
        else
        {
            // Every other case, including a target at a smaller depth, runs from a bottom corner
            // of the source to the opposite top corner of the target, toward the side where the
            // target's lane lies.
            if (toLayout.lane > fromLayout.lane)
            {
                startPos = GetBottomRight(fromRT);
                endPos = GetTopLeft(toRT);
            }
            else
            {
                startPos = GetBottomLeft(fromRT);
                endPos = GetTopRight(toRT);
            }
        }

        // ---- DRAW LINE ----
        Vector2 dir = endPos - startPos;
        float length = dir.magnitude;

        // The line is centered on the midpoint, stretched to the distance and turned to the
        // direction's angle. From (0, -180) to (100, -280) the length is about 141.4 and the angle
        // -45 degrees.
        line.anchoredPosition = (startPos + endPos) * 0.5f;

        Vector2 size = line.sizeDelta;
        size.x = length;
        line.sizeDelta = size;

        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        line.localRotation = Quaternion.Euler(0, 0, angle);
    }

    #endregion

    #region SMG Endings

    public void ShowEndingsForRoute(string routeId)
    {
        EndingScreenGO.SetActive(true);
        EndingScreenGO.GetComponent<AppAnimation>().EnableAnimation();
        ClearEndingUI();

        var route = routeRegistry.GetRoute(routeId);
        // Ending unlocks are read from the registry's route progression, not from the route's
        // progressData that the flowchart uses.
        var progress = ServerLocator.Instance.RouteRegistry.GetRouteProgression(routeId);

        // Every ending of the route gets an item; the unlock flag only decides how that item is
        // initialized.
        foreach (var ending in route.endings)
        {
            SpawnEndingItem(ending, progress);
        }
    }

    private void ClearEndingUI()
    {
        for (int i = endingContainer.childCount - 1; i >= 0; i--)
            Destroy(endingContainer.GetChild(i).gameObject);
    }

    private void SpawnEndingItem(EndingDefinition ending, RouteProgressData progress)
    {
        var item = Instantiate(endingItemPrefab, endingContainer);

        bool unlocked = progress.unlockedEndings.Contains(ending.endingId);

        item.Initialize(ending, unlocked);
    }

    #endregion
}

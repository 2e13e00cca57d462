/*
 * Gives the scene one place to reach its managers and shared objects. Awake keeps the first
 * instance and removes the component from any later duplicate. It then finds the service managers
 * among its own children and sets vsync and a 60 fps target. Components that read Instance in
 * their own Awake need this Awake to have run first.
 */
using UnityEngine;
using UnityEngine.Serialization;
public class ServerLocator : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and never cleared.
    /// </summary>
    public static ServerLocator Instance { get; private set; }
    public GalleryManager GalleryManager { get; private set; }
    public AudioManager AudioManager { get; private set; }
    public ChatManager ChatManager { get; private set; }
    public RouteRegistry RouteRegistry { get; private set; }
    public GalleryRegistry GalleryRegistry { get; private set; }
    public BacklogManager BacklogManager { get; private set; }

    public GameObject FullScreenOverlay;
    public HomePageManager HPManager;
    public SMGManager SMGManager;
    public Clock CornerClock;
    public Settings Settings;
    public LockScreen LockScreen;
    public Canvas MainCanvas;
    /// <summary>
    /// RestoreJump removes this popup if one is set.
    /// </summary>
    public PopupMessage ActivePopup;
    public Transform PopupMessagePrefab;
    public Transform PopupAlertPrefab;
    public Transform PopupGenericPrefab;
    public Transform PopupTimeSkipPrefab;
    public Transform PopupEndingPrefab;
    public Animator AC;
    [FormerlySerializedAs("D83J3K3o")]
    public bool PatreonMode;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        Instance = this;

        // Only children are searched, so a manager placed elsewhere leaves its property null.
        GalleryManager = GetComponentInChildren<GalleryManager>();
        AudioManager = GetComponentInChildren<AudioManager>();
        ChatManager = GetComponentInChildren<ChatManager>();
        BacklogManager = GetComponentInChildren<BacklogManager>();
        RouteRegistry = GetComponentInChildren<RouteRegistry>();
        GalleryRegistry = GetComponentInChildren<GalleryRegistry>();

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;
    }
}

/*
 * Drives one route's card: a gallery counter, a character image chosen by unlock progress, and a
 * route button whose label and state follow the player's progress. SetHeroineSMGGalleryInfo
 * refreshes the button, stores the counter text and picks the sprite, while the gallery, endings
 * and flowchart buttons forward routeId to the SMG manager. Pressing the route button toggles a
 * confirmation prompt whose confirm button is rewired each time to start or switch to this route
 * and then return home.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeroineSMGCard : MonoBehaviour

{
    [Header("Colors")]
    [SerializeField] private Color32 StartButtonActiveColor = new Color32 (118, 150, 183, 255);
    [SerializeField] private Color32 StartButtonInactiveColor = new Color32 (45, 72, 100, 255);
    [Header("Labels")]
    [SerializeField] private string StartAssignmentLabel = "Begin assignment";
    [SerializeField] private string CurrentAssignmentLabel = "Current assignment";
    [SerializeField] private string SwitchAssignmentLabel = "Switch assignment";
    [SerializeField] private string CompleteAssignmentLabel = "Assigment complete!";
    [SerializeField] private string CompleteTutorialLabel = "Complete tutorial";
    public string routeId;

    /// <summary>
    /// Highest sprite index reached by progress; IterateSprite cycles only up to it.
    /// </summary>
    private int unlockedSpriteIndex;
    private int spriteIterator;

    [Header("Visuals")]
    [SerializeField] private Image SmgImage;
    [SerializeField] private Sprite[] SmgSprites;
    [SerializeField] private GameObject IterateSpriteButton;

    [Header("Gallery")]
    [SerializeField] private Button GalleryButton;
    [SerializeField] private TextMeshProUGUI GalleryUnlockCounter1;
    /// <summary>
    /// Read by the gallery button when it is clicked, so it carries the last value passed to
    /// SetHeroineSMGGalleryInfo.
    /// </summary>
    private string galleryUnlockCounter;

    [Header("Endings/Flowchart")]
    [SerializeField] private Button EndingsButton;
    [SerializeField] private Button FlowchartButton;

    [Header("Route Button")]
    [SerializeField] private Button routeActivationButton;
    [SerializeField] private TextMeshProUGUI routeActivationButtonText;
    /// <summary>
    /// 0 starts the route and 1 switches to it; it is only written in the branches that leave the
    /// button clickable.
    /// </summary>
    private int buttonMode;

    [SerializeField] private GameObject SMGRouteStartButtonPrompt;
    [SerializeField] private Button PromptButton;


    private void Awake()
    {
        // The lambdas read routeId and galleryUnlockCounter at click time, not at Awake, so later
        // assignments are picked up.
        GalleryButton.onClick.AddListener(() => ServerLocator.Instance.SMGManager.OpenHeroineGallery(routeId, galleryUnlockCounter));
        EndingsButton.onClick.AddListener(() => ServerLocator.Instance.SMGManager.ShowEndingsForRoute(routeId));
        FlowchartButton.onClick.AddListener(() => ServerLocator.Instance.SMGManager.ShowProgressForRoute(routeId));
        
    }

    public void SetHeroineSMGGalleryInfo(string galleryUnlockString, float unlockPercentage)
    {
        SetRouteActivationButton();
        this.galleryUnlockCounter = galleryUnlockString;
        GalleryUnlockCounter1.text = galleryUnlockString;

        ApplyProgressSprite(unlockPercentage);
    }

    private void ApplyProgressSprite(float unlockPercentage)
    {
        if (SmgSprites == null || SmgSprites.Length == 0)
            return;
       
        unlockPercentage = Mathf.Clamp01(unlockPercentage);

        int totalSprites = SmgSprites.Length;
        // Example: with 5 sprites, 0.5 gives floor(2.5), which is index 2, and 1.0 gives 5, which
        // the check below turns into 4.
        int targetIndex = Mathf.FloorToInt(unlockPercentage * totalSprites);

        // Clamp to last valid sprite (handles 100%)
        if (targetIndex >= totalSprites)
            targetIndex = totalSprites - 1;

        this.SmgImage.sprite = SmgSprites[targetIndex];
        this.unlockedSpriteIndex = targetIndex;

        this.IterateSpriteButton.SetActive (targetIndex > 0);
        // Starting the iterator at the unlocked index makes the first IterateSprite call wrap to
        // sprite 0.
        this.spriteIterator = this.unlockedSpriteIndex;
    }

    public void IterateSprite()
    {
        spriteIterator++;
        // E.g. with an unlocked index of 2, repeated calls show 0, 1, 2, then 0 again.
        if (spriteIterator > unlockedSpriteIndex)
            spriteIterator = 0;

        this.SmgImage.sprite = SmgSprites[spriteIterator];
    }


    public void SetRouteActivationButton()
    {
        // GetInt returns 0 when the key is absent, so a fresh install lands here. The checks run
        // in priority order: tutorial, active route, finished story, then visited progress.
        if (PlayerPrefs.GetInt("tutorialCompleted") == 0)
        {
            routeActivationButtonText.text = CompleteTutorialLabel;
            routeActivationButton.interactable = false;
            routeActivationButton.image.color = StartButtonInactiveColor;
            return;
        }

        string currentRoute = PlayerPrefs.GetString("currentRoute");

        if (currentRoute == routeId)
        {
            routeActivationButtonText.text = CurrentAssignmentLabel;
            routeActivationButton.interactable = false;
            routeActivationButton.image.color = StartButtonInactiveColor;
            return;
        }

        if(ServerLocator.Instance.ChatManager.CheckIfStoryEnded(routeId))
        {
            routeActivationButtonText.text = CompleteAssignmentLabel;
            routeActivationButton.interactable = false;
            routeActivationButton.image.color = StartButtonInactiveColor;
            return;
        }

        // Any visited stitch means earlier progress exists, so confirming loads the existing route
        // instead of starting a new one.
        if(ServerLocator.Instance.RouteRegistry.GetRouteProgression(routeId).visitedStitches.Count > 0)
        {
            routeActivationButtonText.text = SwitchAssignmentLabel;
            routeActivationButton.interactable = true;
            routeActivationButton.image.color = StartButtonActiveColor;
            buttonMode = 1; // Switch route mode

            return;
        }

        routeActivationButtonText.text = StartAssignmentLabel;
        routeActivationButton.interactable = true;
        routeActivationButton.image.color = StartButtonActiveColor;
        buttonMode = 0; // Set route mode
    }


    public void RouteActivationButton()
    {
        SMGRouteStartButtonPrompt.SetActive(!SMGRouteStartButtonPrompt.activeInHierarchy);

        // Without clearing, each press would add another pair of listeners and one confirm would
        // start or switch the route several times; only listeners added from code are removed.
        PromptButton.onClick.RemoveAllListeners();
        PromptButton.onClick.AddListener(() => SMGRouteStartButtonPrompt.SetActive(false));
        if(buttonMode == 0)
            PromptButton.onClick.AddListener(() => StartRoute());
        else
            PromptButton.onClick.AddListener(() => SwitchRoute());
        return;
    }


    private void StartRoute()
    {
        ServerLocator.Instance.ChatManager.StartNewRoute (routeId);
        ServerLocator.Instance.HPManager.HomeButton();
    }

    private void SwitchRoute()
    {
        ServerLocator.Instance.ChatManager.LoadExistingRoute(routeId, true);
        ServerLocator.Instance.HPManager.HomeButton();
    }
}

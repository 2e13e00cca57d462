/*
 * Fills the container with one reset button per non-tutorial route when the panel first starts,
 * then asks for confirmation before resetting the chosen route and hiding the panel. Open and
 * Close only toggle visibility, so the buttons are not rebuilt.
 */
using UnityEngine;

public class ResetRoutePanel : MonoBehaviour
{
    [SerializeField] private Transform buttonContainer;
    [SerializeField] private HeroineResetButton buttonPrefab;
    [SerializeField] private ConfirmationPopup confirmationPopup;

    void Start() => BuildButtons();

    public void Open() => gameObject.SetActive(true); 

    private void BuildButtons()
    {
        // Clear old buttons
        foreach (Transform child in buttonContainer)
            Destroy(child.gameObject);

        foreach (var route in ServerLocator.Instance.RouteRegistry.Routes)
        {
            if (route.isTutorial) continue; // don't show tutorial as a reset option

            var btn = Instantiate(buttonPrefab, buttonContainer);
            btn.Initialize(route, OnHeroineSelected);
        }
    }

    private void OnHeroineSelected(RouteDefinition route)
    {
        confirmationPopup.Show(
            $"Reset progress for {route.routeName}?",
            () => {
                ServerLocator.Instance.Settings.ResetRoute(route.routeId);
                Close();
            }
        );
    }

    public void Close() => gameObject.SetActive(false);
}

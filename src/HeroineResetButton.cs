/*
 * Button that shows a route's icon and hands that route to a supplied callback when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class HeroineResetButton : MonoBehaviour
{
    [SerializeField]
    private Image portrait;
    [SerializeField]
    private Button button;

    private RouteDefinition route;

    public void Initialize(RouteDefinition routeDef, Action<RouteDefinition> callback)
    {
        route = routeDef;

        portrait.sprite = route.routeIcon;

        // Earlier listeners are removed, so re-initializing replaces the callback. A null callback
        // makes clicks do nothing.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            callback?.Invoke(route);
        });
    }
}

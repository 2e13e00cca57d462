/*
 * Indexes the serialized routes by id and builds each route's progress on Awake. A build takes the
 * design-time skeleton, applies per-node patreon flags, loads saved state into it and logs
 * flowchart warnings. SetCurrent also rebuilds, so in-memory changes not yet saved give way to the
 * stored copy. Chat and contact lookups search only the current route.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RouteRegistry : MonoBehaviour
{
    [SerializeField] List<RouteDefinition> routes;
    public string DefaultRouteId;
    Dictionary<string, RouteDefinition> byId;
    public List<RouteDefinition> Routes => routes;

    public RouteDefinition CurrentRoute { get; private set; }


    void Awake()
    {
        // ToDictionary throws on a duplicate routeId, so ids must be unique.
        byId = routes.ToDictionary(r => r.routeId, r => r);
        Initialize();
    }

    public void Initialize()
    {
        foreach (var route in routes)
        {
            route.progressData = BuildAndValidate(route);
        }
    }

    public RouteProgressData BuildAndValidate(RouteDefinition route)
    {
        // 1. Build design-time skeleton
        var progress = RouteProgressBuilder.Build(route);
        // Extract design-time patreon flags
        var patreonLookup = route.patreonProgressNodes.ToDictionary(x => x.nodeId, x => x.isPatreonOnly);

        // Apply them to progression
        foreach (var node in progress.nodes.Values)
        {
            if (patreonLookup.TryGetValue(node.nodeId, out var value))
                node.isPatreonOnly = value;
        }
        // 2. Attach runtime state
        RouteProgressStorage.Load(progress);
        // 3. Report flowchart problems
        foreach (string warning in FlowchartValidator.Validate(progress).warnings)
            Debug.LogWarning(warning);

        return progress;
    }


    /// <summary>
    /// Also stores the id in PlayerPrefs, which TutorialInit reads on the next start.
    /// </summary>
    public void SetCurrent(string routeId)
    {
        CurrentRoute = GetRoute(routeId);
        PlayerPrefs.SetString("currentRoute", routeId);

        CurrentRoute.progressData = BuildAndValidate(CurrentRoute);
    }

    public RouteDefinition GetRoute(string id)
    {
        // An unknown id logs an error and returns null.
        if (!byId.TryGetValue(id, out var route))
        {
            Debug.LogError($"Route not found: {id}");
        }
        return route;
    }

    public RouteProgressData GetRouteProgression(string routeId)
    {
        var route = GetRoute(routeId);
        if (route.progressData == null)
        {
            Debug.LogError("Current route data is not initialized");
            return null;
        }
        return route.progressData;
    }
    public RouteProgressData GetCurrentRouteProgression()
    {
        if (CurrentRoute.progressData == null)
        {
            Debug.LogError("Current route data is not initialized");
            return null;
        }
        return CurrentRoute.progressData;
    }
    public ChatDefinition GetChat(string chatId)
    {
        if (CurrentRoute == null)
        {
            Debug.LogError("No active route");
            return null;
        }

        var chat = CurrentRoute.chats
            .FirstOrDefault(c => c.chatId == chatId);

        if (chat == null)
        {
            Debug.LogError($"Chat '{chatId}' not found in route '{CurrentRoute.routeId}'");
        }

        return chat;
    }
    public ContactDefinition GetContactByVar(string contactVar)
    {
        return CurrentRoute.contacts
            .FirstOrDefault(c => c.contactId == contactVar);
    }
    /// <summary>
    /// Returns the subRoutes of the first route with that heroineId, or null if there is none.
    /// </summary>
    public string[] GetRoutesForHeroine(string heroineId)
    {
        foreach (var route in routes)
        {
            if (route.heroineId == heroineId)
                return route.subRoutes;
        }

        return null; // not found
    }
}

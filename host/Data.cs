/*
 * Builds in memory the assets the scene loads: one default wallpaper, six gallery items, four
 * chats and three routes, each route holding its chats, contacts, endings and story files. Each
 * item carries a route id and a sub-route id. These line up with the routes' ids and heroine ids,
 * because Route makes the heroine id a route's only sub-route. The helpers create ScriptableObject
 * instances, except endings, which are plain objects, and give each asset a sprite that has only a
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The ScriptableObject assets of the scene: chats, contacts, routes with their stories, endings and
/// gallery items.
/// </summary>
public class Data
{
    public readonly List<RouteDefinition> routes = new();
    public readonly List<GalleryItemSO> items = new();
    public readonly GalleryItemSO defaultWallpaper;

    public Data()
    {
        // The default wallpaper is kept separate from items, so it is not among the gallery items
        // handed to the registry.
        defaultWallpaper = Item("home", "home", "default");

        items.Add(Item("route0", "guide", "1"));
        // Of the four route1 items, only the first is horizontal and only the fourth is exclusive.
        items.Add(Item("route1", "mia", "1", horizontal: true));
        items.Add(Item("route1", "mia", "2"));
        items.Add(Item("route1", "mia", "3"));
        items.Add(Item("route1", "mia", "4", patreon: true));
        items.Add(Item("route2", "lena", "1"));

        var guide = Chat("guide", "Guide");
        var mia = Chat("mia", "Mia");
        var sam = Chat("sam", "Sam");
        var lena = Chat("lena", "Lena");

        var tutorial = Route("route0", "guide", "Tutorial", new Color(0.5f, 0.5f, 0.5f), new[] { guide },
            new[] { Contact("guide", true, guide) }, new List<EndingDefinition>());
        // SceneBuilder leaves routes with this flag out of the SMG cards, so the tutorial gets no
        // card.
        tutorial.isTutorial = true;

        // Both chats belong to route1, but only the mia contact is persistent; the sam contact is
        // not.
        var route1 = Route("route1", "mia", "Mia", new Color(0.9f, 0.5f, 0.6f), new[] { mia, sam },
            new[] { Contact("mia", true, mia), Contact("sam", false, sam) },
            new List<EndingDefinition>
            {
                Ending("good", "Dinner date"),
                Ending("bad", "Alone again"),
                Ending("secret", "Secret night", patreon: true)
            });
        // This extra progress node reuses the id "bad" of route1's bad ending and has its flag set
        // true.
        route1.patreonProgressNodes.Add(new PatreonProgressNode { nodeId = "bad", isPatreonOnly = true });

        var route2 = Route("route2", "lena", "Lena", new Color(0.4f, 0.6f, 0.9f), new[] { lena },
            new[] { Contact("lena", true, lena) }, new List<EndingDefinition> { Ending("end", "Goodbye") });

        // The routes go into the list in this order: route0, route1, route2.
        routes.AddRange(new[] { tutorial, route1, route2 });
    }

    static GalleryItemSO Item(string routeId, string subRouteId, string itemId, bool horizontal = false, bool patreon = false)
    {
        var item = ScriptableObject.CreateInstance<GalleryItemSO>();
        // Asset and sprite names come from the sub-route id and the item id: ("route1", "mia",
        // "2") gives mia_2 and mia_2.png.
        item.name = $"{subRouteId}_{itemId}";
        item.routeId = routeId;
        item.subRouteId = subRouteId;
        item.itemId = itemId;
        item.sprite = new Sprite { name = $"{subRouteId}_{itemId}.png" };
        item.isHorisontal = horizontal;
        item.patreonExclusive = patreon;
        item.tags = new List<string>();
        return item;
    }

    static ChatDefinition Chat(string id, string displayName)
    {
        var chat = ScriptableObject.CreateInstance<ChatDefinition>();
        chat.chatId = id;
        chat.displayName = displayName;
        chat.avatar = new Sprite { name = id + "_avatar" };
        return chat;
    }

    static ContactDefinition Contact(string id, bool persistent, ChatDefinition chat)
    {
        var contact = ScriptableObject.CreateInstance<ContactDefinition>();
        contact.contactId = id;
        contact.persistent = persistent;
        contact.chat = chat;
        return contact;
    }

    /// <summary>
    /// Endings use an object initializer rather than CreateInstance, and each gets an image named
    /// "ending_" plus its id.
    /// </summary>
    static EndingDefinition Ending(string id, string displayName, bool patreon = false) => new()
    {
        endingId = id,
        displayName = displayName,
        image = new Sprite { name = "ending_" + id },
        patreonExclusive = patreon
    };

    static RouteDefinition Route(string id, string heroineId, string name, Color color, ChatDefinition[] chats,
        ContactDefinition[] contacts, List<EndingDefinition> endings)
    {
        var route = ScriptableObject.CreateInstance<RouteDefinition>();
        route.routeId = id;
        route.heroineId = heroineId;
        // Every route has exactly one sub-route, equal to its heroine id.
        route.subRoutes = new[] { heroineId };
        // The story files are read from Ink/<routeId>.json and Ink/<routeId>.ink while the data is
        // built, so a missing file throws during Build. The entry knot is the route id itself.
        route.inkAsset = SceneBuilder.Load($"Ink/{id}.json");
        route.inkSourceFile = SceneBuilder.Load($"Ink/{id}.ink");
        route.entryKnot = id;
        route.chats = chats.ToList();
        route.contacts = contacts.ToList();
        route.endings = endings;
        route.flowchartColor = color;
        route.routeIcon = new Sprite { name = heroineId + "_icon" };
        route.routeName = name;
        return route;
    }
}

/*
 * Builds a route's contact list from an Ink story, with one ContactUI per contact indexed by both
 * contact id and chat id. A non-persistent contact is shown once the Ink variable named by its
 * contact id becomes true. Hidden rows are kept at the bottom of the list, and rows that get a new
 * message move to the top.
 */
using Ink.Runtime;
using System.Collections.Generic;
using UnityEngine;

public class ContactsPanel : MonoBehaviour
{
    [SerializeField] private Transform contentRoot;
    [SerializeField] private ContactUI contactPrefab;

    private Dictionary<string, ContactUI> contacts = new();
    private Dictionary<string, ContactUI> contactsByChatId = new();

    Story story;

    public void Build(RouteDefinition route, Story currentStory)
    {
        Clear();
        story = currentStory;
        foreach (var contactDef in route.contacts)
        {
            var ui = Instantiate(contactPrefab, contentRoot);
            ui.Initialize(contactDef);

            // Dictionary.Add throws on a repeated key, so contact ids and chat ids must each be
            // unique within a route.
            contacts.Add(contactDef.contactId, ui);
            contactsByChatId.Add(contactDef.chat.chatId, ui);

            BindContactVisibility(contactDef, ui);
        }

        PushInvisibleChats();
    }

    /// <summary>
    /// Persistent contacts are always shown. Others read the Ink variable named by their contactId,
    /// which must hold a bool for the cast to succeed. The observer only ever reveals, so the
    /// variable turning false later does not hide the row.
    /// </summary>
    private void BindContactVisibility(ContactDefinition def, ContactUI ui)
    {
        // Initial state
        bool isVisible = def.persistent || (bool)story.variablesState[def.contactId];
        ui.SetVisible(isVisible);

        if (def.persistent)
            return; // no observer needed

        // Observe Ink variable
        story.ObserveVariable(def.contactId, (name, value) =>
        {
            // Only a true value acts, and each reveal sorts the remaining hidden rows to the end
            // again.
            if (value is bool b && b)
            {
                ui.SetVisible(true);
                PushInvisibleChats();
            }
        });
    }

    public void UpdateLastMessage(string chatId, string message)
    {
        // Chat ids not in this route are ignored.
        if (!contactsByChatId.TryGetValue(chatId, out var ui))
            return;

        ui.SetLastMessage(message);

        // Move to top like iOS
        ui.transform.SetAsFirstSibling();
    }

    public void ForceUnlockAll()
    {
        foreach (var (_, ui) in contacts)
        {
            ui.SetVisible(true);
        }
    }

    private void PushInvisibleChats()
    {
        // Moves each hidden row to the end in turn, so visible rows stay ahead of them in their
        // current order.
        foreach (var (_, ui) in contacts)
        {
            if (!ui.visible)
                ui.transform.SetAsLastSibling();
        }
    }

    public void MarkUnread(string contactId)
    {
        if (contacts.TryGetValue(contactId, out var ui))
            ui.SetUnread(true);
    }

    private void Clear()
    {
        // Destroys every child of contentRoot, not only the rows made by Build, before both lookup
        // tables are emptied.
        foreach (Transform child in contentRoot)
            Destroy(child.gameObject);

        contacts.Clear();
        contactsByChatId.Clear();
    }
}

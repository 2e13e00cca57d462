/*
 * Asset linking a contact id and persistence flag to its chat definition.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Phone/Contact")]
public class ContactDefinition : ScriptableObject
{
    public string contactId;
    public bool persistent;
    public ChatDefinition chat;
}

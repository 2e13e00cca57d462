using UnityEngine;

/// <summary>
/// Adds Phone &gt; Chat to the asset creation menu.
/// </summary>
[CreateAssetMenu(menuName = "Phone/Chat")]
public class ChatDefinition : ScriptableObject {
    public string chatId;        // e.g. "TCo"
    public string displayName;   // e.g. "The Company"
    public Sprite avatar;        // optional little profile picture
}

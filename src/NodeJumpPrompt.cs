/*
 * Remembers a node id and shows itself; Confirm only hides the prompt again.
 */
using UnityEngine;

public class NodeJumpPrompt : MonoBehaviour
{
    private string pendingNodeId;

    public void Show(string nodeId)
    {
        pendingNodeId = nodeId;
        gameObject.SetActive(true);
    }

    public void Confirm()
    {
        gameObject.SetActive(false);
    }
}

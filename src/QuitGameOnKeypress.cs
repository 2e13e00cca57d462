using UnityEngine;

public class QuitGameOnKeypress : MonoBehaviour {
    // Update is called once per frame
    void Update() {
        // Checked every frame, so one press quits on that frame.
        if (Input.GetKeyDown(key)) {
            // Ignored when running inside the Unity editor.
            Application.Quit();
        }
    }

    public KeyCode key = KeyCode.Escape;
}

/*
 * Drives the phone camera in three steps. SetupCamera loads a shot and links a chat. ShootCamera
 * passes the shot to that chat, switches chatsToggle on and plays the shutter sound.
 * DeactivateCamera then clears the image to black and drops the link.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhoneCamera : MonoBehaviour
{
    [SerializeField] private Image GalleryPreview;
    [SerializeField] private Image CameraShotImage;
    [SerializeField] private Toggle chatsToggle;

    public bool cameraActive { get; private set; }

    private ChatHandler chatLink;

    public void DeactivateCamera()
    {
        cameraActive = false;
        chatLink = null;
        CameraShotImage.sprite = null;
        CameraShotImage.color = Color.black;
        ServerLocator.Instance.AC.Play("Empty0");
    }

    public void SetupCamera(Sprite _camShot, ChatHandler _chat)
    {
        ServerLocator.Instance.AC.Play("CameraShake");
        cameraActive = true;
        CameraShotImage.color = Color.white;
        CameraShotImage.sprite = _camShot;
        chatLink = _chat;
    }
    
    public void ShootCamera()
    {
        // chatLink is null until SetupCamera runs, and this flag is what guards the call below.
        if (!cameraActive)
            return;

        chatLink.OnCameraShot();
        chatsToggle.isOn = true;

        ServerLocator.Instance.AudioManager.Play("shutter",0.4f);

        DeactivateCamera();
    }
}

/*
 * Runs the settings screen: binds three skip toggles and the SFX volume slider to PlayerPrefs, and
 * offers route resets. The skip flags are static properties that read PlayerPrefs on every access,
 * so other code can read them without an instance. Start stores 0.7 as the volume when none
 * exists, sets the slider, then sets each toggle from its stored value without firing events and
 * wires later changes back. The resets delete route save files and go through ServerLocator to
 * rebuild progress, clear chat logs and restart chats or the tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    [SerializeField] Slider SFXVolumeSlider;

    [SerializeField] List<GameObject> disableList;
   

    [Header("Toggles")]
    [SerializeField] Toggle SkipPlayerInputToggle;
    [SerializeField] Toggle SkipCameraInputToggle;
    [SerializeField] Toggle SkipAfterChoiceToggle;
    /// <summary>
    /// With no stored key, skipping player input and camera input default to on, and skipping after
    /// a choice defaults to off.
    /// </summary>
    public static bool SkipPlayerInput
    {
        get => PlayerPrefs.GetInt("PlayerSkip", 1) == 1;
        set => PlayerPrefs.SetInt("PlayerSkip", value ? 1 : 0);
    }

    public static bool SkipCameraInput
    {
        get => PlayerPrefs.GetInt("CameraSkip", 1) == 1;
        set => PlayerPrefs.SetInt("CameraSkip", value ? 1 : 0);
    }

    public static bool SkipAfterChoice
    {
        get => PlayerPrefs.GetInt("SkipAfterChoice", 0) == 1;
        set => PlayerPrefs.SetInt("SkipAfterChoice", value ? 1 : 0);
    }
    void Start()
    {
        if (!PlayerPrefs.HasKey("sfxVolume"))
        {
            PlayerPrefs.SetFloat("sfxVolume", .7f);
        }

        SFXVolumeSlider.value = PlayerPrefs.GetFloat("sfxVolume");

        SetToggles();

    }

    void SetToggles()
    {
        BindToggle(SkipPlayerInputToggle, () => SkipPlayerInput, v => SkipPlayerInput = v);
        BindToggle(SkipCameraInputToggle, () => SkipCameraInput, v => SkipCameraInput = v);
        BindToggle(SkipAfterChoiceToggle, () => SkipAfterChoice, v => SkipAfterChoice = v);
    }

    /// <summary>
    /// Because the initial state is set without notifying, binding never writes PlayerPrefs; only
    /// user changes reach the setter.
    /// </summary>
    void BindToggle(Toggle toggle,Func<bool> getter,Action<bool> setter)
    {
        // Set initial state without triggering events
        toggle.SetIsOnWithoutNotify(getter());

        // Listen for changes
        toggle.onValueChanged.AddListener(setter.Invoke);
    }



    /// <summary>
    /// Stores the volume and passes it on to the audio manager straight away.
    /// </summary>
    public void SetSFXVolume(float volume)
    {
        PlayerPrefs.SetFloat("sfxVolume", volume);
        ServerLocator.Instance.AudioManager.UpdateVolume(volume);
    }

    /// <summary>
    /// Deactivates every object in disableList.
    /// </summary>
    public void OnEnableSim()
    {
        foreach (GameObject disableObject in disableList)
        {
            disableObject.SetActive(false);
        }
    }

    //Force Reset on a specific route
    public void ResetRoute(string routeId)
    {
        // The save file is deleted before the progress is rebuilt onto the route asset, and the
        // backlogs are cleared after that. The chat restarts only when this route is the one
        // stored under currentRoute.
        RouteDefinition route = ServerLocator.Instance.RouteRegistry.GetRoute(routeId);
        RouteProgressStorage.Clear(routeId);

        // Rebuild a fresh data copy and assign it back into the SO
        route.progressData = ServerLocator.Instance.RouteRegistry.BuildAndValidate(route);


        ServerLocator.Instance.BacklogManager.ClearLogsForRoute(route);

        if(PlayerPrefs.GetString("currentRoute") == routeId)
        {
            ServerLocator.Instance.ChatManager.StartNewRoute(routeId);

        }

    }
    public void ResetCurrrentRoute()
    {
        // Uses the registry's current route rather than the currentRoute preference.
        string routeId = ServerLocator.Instance.RouteRegistry.CurrentRoute.routeId;

        // StartNewRoute clears the chat logs, destroys the old chats and rebuilds progress from
        // the cleared save.
        RouteProgressStorage.Clear(routeId);
        ServerLocator.Instance.ChatManager.StartNewRoute(routeId);

        Debug.Log($"[Reset] Route {routeId} reset");
    }

    public void FullReset()
    {
        // Clear all persistent stuff
        PlayerPrefs.DeleteAll();
        // After DeleteAll the skip flags read their defaults again, and the stored volume is gone
        // until Start runs next.
        BacklogManager backlog = ServerLocator.Instance.BacklogManager;

        // Reset app state
        backlog.ClearAllChatLogs(); //clears chats
        backlog.ClearChatsForCurrentRoute(); //clears runtime points
        RouteProgressStorage.ClearAll();
        ServerLocator.Instance.ChatManager.ResetCurrentStory(); //destroys message bubbles
        ServerLocator.Instance.HPManager.ResetWallpaper(); //destroys current CG

        //Clear Active Popups
        if (ServerLocator.Instance.ActivePopup != null)
        {
            ServerLocator.Instance.ActivePopup.RemovePopup();
        }

        //Restart Tutorial
        ServerLocator.Instance.RouteRegistry.Initialize();
        ServerLocator.Instance.ChatManager.TutorialInit(); //starts the tutorial

        Debug.Log("[Reset] Full reset completed");
    }


}

/*
 * Runs a pause menu: while shown it registers itself as the UI system's modal listener and sets
 * its toggles from the stored sound and music flags. It then handles button and toggle messages.
 * Quit and Restart start a fade-out and defer the level change until the fade's OnOut event.
 */
#region

using System;
using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;

#endregion

public class PauseMenuController : UIController
{
    #region Public Variables

    public UIToggle soundToggle;
    public UIToggle musicToggle;

    #endregion

    #region Public Methods

    protected override void OnShow()
    {
        // Cleared again in OnHide, so the listener is held only while the menu is visible.
        UISystem.Instance.ModalListner = this;
        soundToggle.toggleState = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
        musicToggle.toggleState = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
        base.OnShow();
    }

    protected override void OnHide()
    {
        UISystem.Instance.ModalListner = null;
        base.OnHide();
    }

    public override void ProcessMessage(UIElement sender, string message)
    {
        Debug.Log("[PauseMenuController] Processing message:" + message);

        if (message == "OnButtonPressed")
        {
            switch (sender.name)
            {
                case "Quit":
                    // Subscribing before FadeOut ensures the handler is attached when OnOut fires,
                    // so quitting waits for the screen to go dark.
                    RacingFadeToBlack.Instance.OnOut += OnFadedOutQuit;
                    RacingFadeToBlack.Instance.FadeOut();
                    return;

                case "Restart":
                    RacingFadeToBlack.Instance.OnOut += OnFadedOutRestart;
                    RacingFadeToBlack.Instance.FadeOut();
                    return;

                case "Resume":
                    Level.Instance.ResumeGame();
                    return;

                case "TestFinished":
                    RacingLevel.Instance.TestRaceFinished();
                    return;
            }
        }

        else if (message.Contains("OnToggle"))
        {
            switch (sender.name)
            {
                case "Music":
                    // The stored flag, not the toggle's state, is copied into SoundManager, then
                    // the database is saved.
                    SoundManager.Instance.MusicEnabled = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
                    GameDatabase.Instance.Save();
                    return;

                case "Sound":
                    SoundManager.Instance.SoundEnabled = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
                    GameDatabase.Instance.Save();
                    return;
            }
        }

        // Messages that match no case, including unknown sender names, fall through to the base
        // handler.
        base.ProcessMessage(sender, message);
    }

    private void OnFadedOutRestart(object sender, EventArgs e)
    {
        Level.Instance.RestartGame();
    }

    private void OnFadedOutQuit(object sender, EventArgs e)
    {
        Level.Instance.QuitToMenu();
    }

    #endregion
}

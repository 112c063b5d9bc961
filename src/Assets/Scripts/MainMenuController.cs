/*
 * Runs the main menu: Awake loads GameDatabase and seeds default settings, starting coins and
 * gems, and the frame rate, before Start applies the sound settings, starts the menu music, and
 * sets up ads and in-app purchases. ProcessMessage handles quit, next-level selection, the
 * Facebook link, the unlock command, and the music and sound toggles, saving the database after
 * each toggle. The static dialog helpers look up named elements through UISystem, so
 * LevelMenuController can use the same confirm, insufficient-funds and IAP dialogs.
 * RefreshAdmobStatus is static too, so other menus can create or destroy the banner.
 */
#region

using System;
using ProGamesKit;
using ProGamesKit.Sprite;
using ProGamesKit.UI;
using UnityEngine;

#endregion

public class MainMenuController : UIController
{
    #region Public Variables

    /// <summary>
    /// Every child must carry a WorldSprite component, because OnHide calls Hide on each one.
    /// </summary>
    public Transform menuSprites;
    public UIToggle soundToggle;
    public UIToggle musicToggle;
    /// <summary>
    /// Camera target applied each time the menu is shown.
    /// </summary>
    public CameraWarpPoint cameraWarpPoint;
    public bool showAds = true;

    #endregion

    // Key which stores the number of times 'continue' is selected.
    public static string numberOfViewsGameDatabaseKey = "MainMenu_NumberOfViews";

    private UIElement _levelMenu;

    #region Public Methods

    /// <summary>
    /// Awake runs before Start, so the database is loaded before Start reads the MusicEnabled and
    /// SoundEnabled values.
    /// </summary>
    protected void Awake()
    {
        // On startup make sure the game database is loaded in.
        GameDatabase.Instance.Load();

        // Set default non-existing values.
        GameDatabase.Instance.SetValueIfKeyUnique("HighScore", 0);
        // SetValueIfKeyUnique writes only missing keys, so values saved by the player are kept.
        GameDatabase.Instance.SetValueIfKeyUnique("NumberOfPlays", 0);
        GameDatabase.Instance.SetValueIfKeyUnique("MusicEnabled", true);
        GameDatabase.Instance.SetValueIfKeyUnique("SoundEnabled", true);
        GameDatabase.Instance.SetValueIfKeyUnique("SelectedVehicle", "JumboRC");
        // Needs DriverMenuController.achievements to hold at least one entry.
        GameDatabase.Instance.SetValueIfKeyUnique("SelectedDriverHead", DriverMenuController.achievements[0].sprite);
        GameDatabase.Instance.SetValueIfKeyUnique("Rating_HasProvidiedRating", false);
        GameDatabase.Instance.SetValueIfKeyUnique(numberOfViewsGameDatabaseKey, 0);

        // Debug, to make it easy to test coolovers.
        CoinsManager.SetStartingCoins(1000);
        GemsManager.SetStartingGems(35);

        // On iOS there are some default frame rate issues. Set it to 60 fps, otherwise it shoots up to 120 fps.
        Application.targetFrameRate = 60;
    }

    protected void Start()
    {
        // After the database is loaded, set the music and sound settings.
        SoundManager.Instance.MusicEnabled = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
        SoundManager.Instance.SoundEnabled = GameDatabase.Instance.GetValue<bool>("SoundEnabled");

        // And play the intro music.
        SoundManager.Instance.PlayMusic("menumusic");

        // Setup Admob - destroy Admob Banner if Ad Free was purchased.
        RefreshAdmobStatus(showAds);

        // Initialize In-App Purchases.
        GameServices.InitIAP();

        // Get store product/price information (not for Debug mode).
        if (!Application.isEditor)
        {
            GameServices.RequestProductInfo();
        }

        GameServices.InitUnityAds();
    }

    public static void RefreshAdmobStatus(bool allowAds)
    {
        // Does nothing in the editor. A missing "AdFree" key counts as not ad-free, and the banner
        // is created only when ads are allowed and not bought off; otherwise it is destroyed.
        if (Application.isEditor == false)
        {
            bool adFree = false;
            if (!GameDatabase.Instance.TryGetValue("AdFree", out adFree))
            {
                adFree = false;
            }
            if (allowAds && !adFree)
            {
                GameServices.InitAdMob();
                GameServices.CreateAdMobBanner();
            }
            else
            {
                GameServices.DestroyAdMobBanner();
            }
        }
    }

    public override void ProcessMessage(UIElement sender, string message)
    {
        // Exact type check, so toggles and other elements fall through to the OnToggle branch.
        if (sender.GetType() == typeof (UIButton))
        {
            UIButton uiButton = (UIButton) sender;
            string onPressedMessage = uiButton.onPressedMessage;

            // Recieved when the quit button is pressed.
            if (onPressedMessage == "ApplicationQuit")
            {
                // The quit happens in Instance_OnOutQuit when the fade raises OnOut, not here.
                RacingFadeToBlack.Instance.OnOut += Instance_OnOutQuit;
                RacingFadeToBlack.Instance.FadeOut();

                Debug.Log("Quitting");
                return;
            }

            // Set the Next level name in the database.
            else if (onPressedMessage == "SetNextLevel")
            {
                // Stores the button's gameDatabaseValue as "NextLevelName".
                GameDatabase.Instance.SetValue("NextLevelName", uiButton.gameDatabaseValue);
                return;
            }

                // Open Facebook 'fan' page.
            else if (onPressedMessage == "Facebook")
            {
                GameServices.LaunchFacebookPage();
                return;
            }

                // Unlock all levels.
            else if (onPressedMessage == "UnlockAll")
            {
                DebugUnlockAllLevels();
                return;
            }
        }

        else if (message.Contains("OnToggle"))
        {
            switch (sender.name)
            {
                case "Music":
                    Debug.Log("[Main Menu] Music toggle");
                    // Music uses ForceMusicEnabled, while sound sets SoundEnabled directly.
                    SoundManager.Instance.ForceMusicEnabled = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
                    GameDatabase.Instance.Save();
                    return;

                case "Sound":
                    SoundManager.Instance.SoundEnabled = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
                    GameDatabase.Instance.Save();
                    return;
            }
        }

        base.ProcessMessage(sender, message);
    }

    private void Instance_OnOutQuit(object sender, EventArgs e)
    {
        Application.Quit();
        // Application.Quit has no effect in the editor, so the screen fades back in there.
        if (Application.isEditor)
        {
            RacingFadeToBlack.Instance.FadeIn();
        }
    }

    protected override void OnShow()
    {
        UISystem.Instance.ModalListner = this;

        HideAllDialogs();

        // Load Admob
        RefreshAdmobStatus(showAds);

        CoinsTally.Instance.Show();
        GemsTally.Instance.Show();
        UIElement facebookButton = UISystem.Instance.GetElement("Facebook");
        facebookButton.Show();

        UIElement unityAdsButton = UISystem.Instance.GetElement("WatchUnityAd");
        unityAdsButton.Show();

        // Toggle visuals are synced from the stored settings each time the menu is shown.
        if (soundToggle != null)
        {
            soundToggle.toggleState = GameDatabase.Instance.GetValue<bool>("SoundEnabled");
        }
        if (musicToggle != null)
        {
            musicToggle.toggleState = GameDatabase.Instance.GetValue<bool>("MusicEnabled");
        }

        // Warp camera if any warp point is set.
        Camera.main.GetComponent<CameraWarpController>().WarpToPoint(cameraWarpPoint);

        base.OnShow();
    }

    protected override void OnHide()
    {
        HideAllDialogs();
        UISystem.Instance.ModalListner = null;

        // Hide each WorldSprite in the Logo.
        if (menuSprites != null)
        {
            foreach (Transform child in menuSprites)
            {
                WorldSprite ws = child.GetComponent<WorldSprite>();
                ws.Hide();
            }
        }
        base.OnHide();
    }

    #endregion

    #region Dialog Methods

    /// <summary>
    /// Casts the "ConfirmPurchase" element with as, so it must be a ConfirmPurchaseController.
    /// LevelMenuController passes a gem price of 0.
    /// </summary>
    public static void ShowConfirmDialog(string message, int priceCoins, int priceGems)
    {
        ConfirmPurchaseController confirmDialog =
            UISystem.Instance.GetElement("ConfirmPurchase") as ConfirmPurchaseController;
        confirmDialog.Message = message;
        confirmDialog.SetPriceText(priceCoins, priceGems);

        confirmDialog.Show();
    }

    public static void HideConfirmDialog()
    {
        UIElement confirmDialog = UISystem.Instance.GetElement("ConfirmPurchase");
        confirmDialog.RequestHide();
    }

    public static void ShowInsufficientFundsDialog()
    {
        UIElement insufficientFundsDialog = UISystem.Instance.GetElement("InsufficientFunds");
        insufficientFundsDialog.Show();
    }

    public static void ShowInsufficientGemsDialog()
    {
        UIElement insufficientFundsDialog = UISystem.Instance.GetElement("InsufficientGems");
        insufficientFundsDialog.Show();
    }

    /// <summary>
    /// Hides both the coins and the gems variants.
    /// </summary>
    public static void HideInsufficientFundsDialog()
    {
        UIElement insufficientFundsDialog = UISystem.Instance.GetElement("InsufficientFunds");
        insufficientFundsDialog.RequestHide();

        insufficientFundsDialog = UISystem.Instance.GetElement("InsufficientGems");
        insufficientFundsDialog.RequestHide();
    }

    public static void ShowIAPMessageDialog(string message)
    {
        IAPMessageController dialog = UISystem.Instance.GetElement("IAPMessage") as IAPMessageController;
        dialog.Message = message;

        dialog.Show();
    }

    public static void HideIAPMessageDialog()
    {
        UIElement dialog = UISystem.Instance.GetElement("IAPMessage");
        dialog.RequestHide();
    }

    /// <summary>
    /// Hides the confirm dialog, both insufficient-funds dialogs and the IAP message.
    /// </summary>
    public static void HideAllDialogs()
    {
        HideConfirmDialog();
        HideInsufficientFundsDialog();
        HideIAPMessageDialog();
    }

    /// <summary>
    /// Writes four fixed "_Unlocked" keys with the string "true" and does not save the database.
    /// </summary>
    public static void DebugUnlockAllLevels()
    {
        Debug.Log("Unlocking all levels");
        GameDatabase.Instance.SetValue("Level01_Unlocked", "true");
        GameDatabase.Instance.SetValue("Level02_Unlocked", "true");
        GameDatabase.Instance.SetValue("Level03_Unlocked", "true");
        GameDatabase.Instance.SetValue("Level04_Unlocked", "true");
    }

    #endregion
}

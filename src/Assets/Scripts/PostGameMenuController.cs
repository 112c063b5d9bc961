/*
 * Fills in the end-of-race screen each time it opens and routes its button presses to a restart or
 * to a menu. The screen shows win or lose content based on the level's completion flag. OnShow
 * caches that flag in levelCleared, which UpdateUI and the Quit handler read later, so OnShow must
 * run first. While a cleared level is on screen, the coin and gem tallies are told to hold down on
 * show and again every frame. Leaving for a menu stores a route name in the game database, saves
 * it, quits the level and then may show an interstitial ad.
 */
using ProGamesKit;
using ProGamesKit.UI;
using UnityEngine;

public class PostGameMenuController : UIController
{
    public bool postedToFacebook;
    public UIElement winElement;
    public UIElement loseElement;
    public UIElement restartButton;
    public UIElement quitButton;
    public UIElement completionBonusElement;
    public UIElement totalCoinsElement;
    public UIElement gameOverTextElement;
    public UIElement newHighScoreElement;
    public CoinsTally inGameCoinsTally;
    public GemsTally inGameGemsTally;
    public Vector3 coinsTallyTargetPos;

    /// <summary>
    /// Copied from the level's completion flag in OnShow. It decides the header text, whether the
    /// tallies are held down, and which menu Quit returns to.
    /// </summary>
    private bool levelCleared;

    protected override void OnShow()
    {
        GameDatabase gameDatabase = GameDatabase.Instance;
        this.inGameCoinsTally = CoinsTally.Instance;
        this.inGameGemsTally = GemsTally.Instance;
        // The header is cast with as and then written unconditionally, so the scene must have a
        // UILabel named GameOverHeader.
        UILabel header = UISystem.Instance.GetElement("GameOverHeader") as UILabel;
        string value = gameDatabase.GetValue<string>("NextLevelName");
        this.levelCleared = ProGamesKit.Level.Instance.levelCompleted;
        if (this.levelCleared)
        {
            int completionBonus = ProGamesKit.Level.Instance.CompletionBonus;
            int completionBonusGems = ProGamesKit.Level.Instance.CompletionBonusGems;
            header.TextValue = "Level Cleared!";
            if (this.winElement != null)
            {
                this.winElement.Show();
            }
            if (this.completionBonusElement != null)
            {
                // For a bonus of 500 coins and 3 gems this builds "~500 + %3 Bonus!". With zero
                // gems it builds "~500 Bonus!".
                string textValue = "~" + completionBonus.ToString();
                if (completionBonusGems > 0)
                {
                    textValue += " + %" + completionBonusGems;
                }
                textValue += " Bonus!";
                this.completionBonusElement.TextValue = textValue;
                this.completionBonusElement.Show();
            }
            if (this.inGameCoinsTally != null)
            {
                this.inGameCoinsTally.HoldDown();
            }
            if (this.inGameGemsTally != null)
            {
                this.inGameGemsTally.HoldDown();
            }
        }
        else
        {
            header.TextValue = "Game Over!";
            if (this.loseElement != null)
            {
                this.loseElement.Show();
            }
        }
        // The total-coins element is filled in only when no game-over text element is assigned. If
        // both are assigned, the total is not shown.
        if (this.gameOverTextElement != null)
        {
            UILabel gameOverText = this.gameOverTextElement as UILabel;
            gameOverText.TextValue = "You finished the race!";
        }
        else if (this.totalCoinsElement != null)
        {
            this.totalCoinsElement.TextValue = "~" + CoinsManager.GetTotalCoins();
            this.totalCoinsElement.Show();
        }
        this.postedToFacebook = false;
        base.OnShow();
    }

    public override void UpdateUI(float deltaTime)
    {
        // Repeats the hold every frame so the tallies stay down for as long as the cleared screen
        // is up.
        if (this.levelCleared)
        {
            if (this.inGameCoinsTally != null)
            {
                this.inGameCoinsTally.HoldDown();
            }
            if (this.inGameGemsTally != null)
            {
                this.inGameGemsTally.HoldDown();
            }
        }
        base.UpdateUI(deltaTime);
    }

    public override void ProcessMessage(UIElement sender, string message)
    {
        if (message == "OnButtonPressed")
        {
            // Buttons are matched by GameObject name, so a renamed button falls through to the
            // base handler.
            switch (sender.name)
            {
                case "Quit":
                    // After a cleared level, Quit goes to the racing level menu route. After a
                    // loss, it goes to the main menu route.
                    if (this.levelCleared)
                    {
                        this.ExitToMainMenu("RacingLevelMenu");
                    }
                    else
                    {
                        this.ExitToMainMenu("MainMenu");
                    }
                    return;

                case "Garage":
                    this.ExitToMainMenu("GarageMenu");
                    return;

                case "Restart":
                    ProGamesKit.Level.Instance.RestartGame();
                    return;

                case "Facebook":
                    return;
            }
        }
        base.ProcessMessage(sender, message);
    }

    private void DisplayInterstitalIfReady()
    {
        // Not called in the editor, or when the AdFree flag is set in the game database.
        if (!Application.isEditor && !GameDatabase.Instance.GetValue<bool>("AdFree"))
        {
            GameServices.DisplayInterstitalIfReady();
        }
    }

    private void ExitToMainMenu(string subMenuRouteName)
    {
        // The chosen submenu route is stored under RouteController's key and saved before the
        // level is quit. The interstitial request comes last.
        GameDatabase.Instance.SetValue(RouteController.databaseKey, subMenuRouteName);
        GameDatabase.Instance.Save();
        ProGamesKit.Level.Instance.QuitToMenu();
        this.DisplayInterstitalIfReady();
    }
}

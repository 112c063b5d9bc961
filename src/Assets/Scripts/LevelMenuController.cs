/*
 * Builds a level-select menu from level header files loaded from Resources "Levels", laying level
 * buttons out in horizontal tiers and scrolling between them. SetupLevelButtons rebuilds every
 * button under a fresh "LevelButtons" child object, making each one a playable button with a
 * top-score label, a priced purchase button, or a "Coming Soon" placeholder. ProcessMessage
 * handles presses: choosing a level stores it in GameDatabase and loads the level scene, while
 * buying goes through MainMenuController's shared confirm dialog, with _itemToPurchase holding the
 * level until "OK" arrives. UpdateUI eases scrollX toward the selected tier every frame and drives
 * two deferred requests: requestUpdateLevelButtons restores input once scrolling settles, and
 * requestSetupAll counts frames down before a full rebuild.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ProGamesKit;
using ProGamesKit.Sprite;
using ProGamesKit.UI;
using UnityEngine;

#endregion

public class LevelMenuController : UIController
{
    #region Public Variables

    /// <summary>
    /// Scene loaded by Application.LoadLevel when a playable level button is pressed.
    /// </summary>
    public string levelSceneName = "ChickMagnetLevel";
    public bool testForcePurchaseCoinsPopup;
    /// <summary>
    /// GetItemCost returns this value for any item name; actual purchases charge the cost taken
    /// from levelDefs.
    /// </summary>
    public int testItemCost = 1000;

    /// <summary>
    /// Each tier's first column starts at y = buttonYStart, and each later button in that column
    /// sits buttonYSpacing lower.
    /// </summary>
    public float buttonYStart = 9f;
    public float buttonYSpacing = .85f;
    public float buttonStatsYOffset = 0.3f;
    /// <summary>
    /// Current horizontal scroll offset, eased toward selectedTier * -tierWidth in UpdateUI and
    /// clamped to the range [-(numTiers - 1) * tierWidth, 0].
    /// </summary>
    public float scrollX;
    /// <summary>
    /// Horizontal distance between tiers; with 8, tier 2 starts 16 units right of tier 0 and its
    /// scroll target is -16.
    /// </summary>
    public float tierWidth = 8f;
    /// <summary>
    /// Indexes tierCrumbs and tierNames directly, so both arrays need at least numTiers entries.
    /// </summary>
    public int selectedTier;

    public UIElement backButton;
    public UIElement buyButton;

    public UIElement prevTier;
    public UIElement nextTier;

    public UIElement purchaseMessage;
    public UIElement tierMarker;
    public UIElement tierTitle;
    public UIElement[] tierCrumbs;
    public string[] tierNames;

    #endregion

    /// <summary>
    /// levelDefs key of the level awaiting confirmation, set on a PurchaseLevel press and cleared
    /// only after PurchaseItem succeeds.
    /// </summary>
    protected string _itemToPurchase;
    protected string _itemToPurchaseKey;

    /// <summary>
    /// When set, UpdateUI waits for the scroll to settle, then re-enables input for the selected
    /// tier and shows its title.
    /// </summary>
    private bool requestUpdateLevelButtons;
    /// <summary>
    /// Frame countdown: after a dialog closes it is set to 10, and SetupAll runs on the UpdateUI
    /// call that brings it to 0.
    /// </summary>
    private int requestSetupAll;
    /// <summary>
    /// Highest tier found in levelDefs plus one, recomputed by each SetupLevelButtons call; it
    /// stays 0 until the first build.
    /// </summary>
    private int numTiers;
    private Transform levelButtonsParent;
    /// <summary>
    /// Static cache keyed by level resource name and shared by every instance; it is filled once by
    /// LoadLevelDefs.
    /// </summary>
    public static Dictionary<string, LevelDefinition<string>> levelDefs;
    /// <summary>
    /// Outer index is the tier; each inner list holds that tier's level buttons, and
    /// ActivateInputForTier uses them.
    /// </summary>
    private List<List<UIElement>> levelButtons;

    #region Public Methods

    /// <summary>
    /// Runs only while levelDefs is null, so later calls reuse the cache. Dictionary.Add throws if
    /// two level assets share a name.
    /// </summary>
    public static void LoadLevelDefs()
    {
        // If levelDefs haven't been loaded in then load them from disk.
        if (levelDefs == null)
        {
            levelDefs = new Dictionary<string, LevelDefinition<string>>();
            UnityEngine.Object[] allLevelFiles = Resources.LoadAll("Levels", typeof (TextAsset));
            foreach (UnityEngine.Object levelFile in allLevelFiles)
            {
                Debug.Log("Loading level header info: \"" + levelFile.name + "\"");
                TextAsset textAsset = levelFile as TextAsset;
                levelDefs.Add(levelFile.name, LoadLevelHeader(textAsset));
            }
        }
    }

    public override void ProcessMessage(UIElement sender, string message)
    {
        // Exact type comparison, so a subclass of UIButton skips these cases and goes to the base
        // handler.
        if (sender.GetType() == typeof (UIButton))
        {
            UIButton uiButton = (UIButton) sender;
            string onPressedMessage = uiButton.onPressedMessage;
            string gameDatabaseValue = uiButton.gameDatabaseValue;
            string gameDatabaseKey = uiButton.gameDatabaseKey;

            // Play level.
            if (onPressedMessage == "LevelSelected")
            {
                // Records the chosen level key under the button's own database key before the
                // scene is replaced.
                GameDatabase.Instance.SetValue(gameDatabaseKey, gameDatabaseValue);

                // Stop the menu music.
                SoundManager.Instance.StopMusic();
                Application.LoadLevel(levelSceneName);
                return;
            }

            // Purchase Level.
            else if (onPressedMessage == "PurchaseLevel")
            {
                // Throws KeyNotFoundException if the button's gameDatabaseValue is not a loaded
                // level name.
                int price = levelDefs[gameDatabaseValue].cost;

                if (CoinsManager.GetTotalCoins() < price)
                {
                    MainMenuController.ShowInsufficientFundsDialog();
                }
                else
                {
                    _itemToPurchase = gameDatabaseValue;
                    _itemToPurchaseKey = "none";

                    MainMenuController.ShowConfirmDialog("Unlock " + levelDefs[gameDatabaseValue].name + "?", price, 0);
                }
                // Either way the level buttons and tier controls are torn down so only the dialog
                // is visible; OK or Cancel later schedules their rebuild through requestSetupAll.
                DestroyLevelButtons();
                HideNextPrevTierButtons();
                HideTierButtons();
                return;
            }

            // When the instance dialog says "ok" just perform the purchase
            // and remove the dialog.
            else if (onPressedMessage.Contains("OK"))
            {
                // PurchaseItem returns false for a level already bought, and in that case
                // _itemToPurchase keeps its value.
                if (PurchaseItem(_itemToPurchase))
                {
                    _itemToPurchase = string.Empty;
                    _itemToPurchaseKey = string.Empty;
                }
                MainMenuController.HideConfirmDialog();

                // Rebuilds ten frames later rather than at once, so buttons and lock states
                // reflect the new purchase.
                requestSetupAll = 10;
                return;
            }

                // When 'cancel' message comes in, hide all the dialog.
            else if (onPressedMessage.Contains("Cancel"))
            {
                MainMenuController.HideAllDialogs();
                requestSetupAll = 10;
                return;
            }
            else if (onPressedMessage.Contains("Tier0"))
            {
                // Direct jumps exist only for tiers 0 to 5. Input stays off for every tier until
                // UpdateUI sees the scroll settle.
                selectedTier = 0;
                requestUpdateLevelButtons = true;
                DisableInputForAllTiers();
                return;
            }
            else if (onPressedMessage.Contains("Tier1"))
            {
                selectedTier = 1;
                requestUpdateLevelButtons = true;
                DisableInputForAllTiers();
                return;
            }
            else if (onPressedMessage.Contains("Tier2"))
            {
                selectedTier = 2;
                requestUpdateLevelButtons = true;
                DisableInputForAllTiers();
                return;
            }
            else if (onPressedMessage.Contains("Tier3"))
            {
                selectedTier = 3;
                requestUpdateLevelButtons = true;
                DisableInputForAllTiers();
                return;
            }
            else if (onPressedMessage.Contains("Tier4"))
            {
                selectedTier = 4;
                requestUpdateLevelButtons = true;
                DisableInputForAllTiers();
                return;
            }
            else if (onPressedMessage.Contains("Tier5"))
            {
                selectedTier = 5;
                requestUpdateLevelButtons = true;
                DisableInputForAllTiers();
                return;
            }
            else if (onPressedMessage.Contains("TierNext"))
            {
                // Stops at the last tier; a press there changes nothing and input is left as it
                // was.
                if (selectedTier < numTiers - 1)
                {
                    selectedTier++;
                    requestUpdateLevelButtons = true;
                    DisableInputForAllTiers();
                }
                return;
            }
            else if (onPressedMessage.Contains("TierPrev"))
            {
                if (selectedTier > 0)
                {
                    selectedTier--;
                    requestUpdateLevelButtons = true;
                    DisableInputForAllTiers();
                }
                return;
            }
            else if (onPressedMessage.Contains("soon"))
            {
                // Swallowed so "Coming Soon" buttons do nothing and never reach the base handler.
                return;
            }
        }
        // Non-button senders and unmatched messages fall through to UIController's handling.
        base.ProcessMessage(sender, message);
    }

    private void SetupAll()
    {
        // Buttons are built first because UpdateNextPrevTierButtons compares against numTiers,
        // which SetupLevelButtons computes.
        SetupLevelButtons();
        UpdateNextPrevTierButtons();
        ShowTierButtons();
        UISystem.Instance.RefreshChildren();
    }

    /// <summary>
    /// With only one tier, selectedTier is both 0 and numTiers - 1, so both arrows are hidden.
    /// </summary>
    private void UpdateNextPrevTierButtons()
    {
        if (selectedTier == 0)
        {
            prevTier.RequestHide();
        }
        else
        {
            prevTier.Show();
        }
        if (selectedTier == numTiers - 1)
        {
            nextTier.RequestHide();
        }
        else
        {
            nextTier.Show();
        }
    }

    private void HideNextPrevTierButtons()
    {
        prevTier.RequestHide();
        nextTier.RequestHide();
    }

    private void ShowTierButtons()
    {
        tierMarker.Show();
        foreach (UIElement uiElement in tierCrumbs)
        {
            uiElement.Show();
        }
    }

    private void HideTierButtons()
    {
        tierMarker.RequestHide();
        foreach (UIElement uiElement in tierCrumbs)
        {
            uiElement.RequestHide();
        }
    }

    public override void UpdateUI(float deltaTime)
    {
        base.UpdateUI(deltaTime);
        float scrollTargetX = selectedTier * -tierWidth;
        // Each call covers 1/16 of the remaining distance, regardless of deltaTime. From 0 toward
        // -8 the values are -0.5, then -0.96875, and so on.
        scrollX = ((scrollX * 15f) + (scrollTargetX * 1f)) / 16f;
        scrollX = Mathf.Clamp(scrollX, -((numTiers - 1) * tierWidth), 0);

        Vector3 p;
        Vector3 p2;
        if (levelButtonsParent != null)
        {
            p = levelButtonsParent.position;
            // The button parent is placed relative to this controller's own x position.
            p.x = scrollX + transform.position.x;
            levelButtonsParent.position = p;
        }

        if (tierMarker != null)
        {
            p2 = tierMarker.transform.position;
            // Moves the marker onto the crumb for the selected tier.
            p2.x = tierCrumbs[selectedTier].transform.position.x;
            tierMarker.transform.position = p2;
        }

        // Delay a little bit when refreshing stats after scroll.
        if (requestUpdateLevelButtons && Mathf.Abs(scrollX - scrollTargetX) < 1f)
        {
            requestUpdateLevelButtons = false;
            UpdateNextPrevTierButtons();
            ActivateInputForTier(selectedTier);
            ShowTierTitle();
        }

        if (requestSetupAll > 0)
        {
            --requestSetupAll;
            // Only the frame that reaches zero triggers SetupAll, so the rebuild happens once per
            // request.
            if (requestSetupAll == 0)
            {
                SetupAll();
            }
        }
    }

    protected override void OnShow()
    {
        // Registers this controller as UISystem's ModalListner while shown; OnHide clears it.
        UISystem.Instance.ModalListner = this;

        SetupLevelButtons();

        // Input for the selected tier comes back through UpdateUI once scrolling settles, and any
        // pending rebuild left from before is cancelled.
        requestUpdateLevelButtons = true;
        requestSetupAll = 0;

        MainMenuController.HideAllDialogs();

        MainMenuController.RefreshAdmobStatus(true);

        CoinsTally.Instance.Show();
        GemsTally.Instance.Show();

        base.OnShow();
    }

    protected override void OnHide()
    {
        MainMenuController.HideAllDialogs();
        UISystem.Instance.ModalListner = null;
        DestroyLevelButtons();
        requestUpdateLevelButtons = false;
        requestSetupAll = 0;
        base.OnHide();
    }

    #endregion

    #region Protected Methods

    protected void SetupLevelButtons()
    {
        // Removes any earlier "LevelButtons" child, so repeated calls never stack duplicate button
        // sets.
        DestroyLevelButtons();

        levelButtons = new List<List<UIElement>>();

        levelButtonsParent = (new GameObject("LevelButtons", typeof (UIElement))).transform;
        levelButtonsParent.parent = transform;
        UIElement uiElement = levelButtonsParent.GetComponent<UIElement>();
        levelButtonsParent.transform.position = new Vector3(0f, 0f, 6f);
        // The new parent is a UIElement, so it is initialised and shown like any other element.
        uiElement.InitUI();

        uiElement.Show();

        LoadLevelDefs();

        // Grab templates
        Transform buttonTemplate = UISystem.Instance.GetElement("LevelTemplate").transform;
        // Hidden templates are cloned for each level and never shown themselves.
        Transform buttonStatsTemplate = UISystem.Instance.GetElement("LevelTemplate_Stats").transform;

        // Hide visibility of templates/prefabs.
        buttonTemplate.GetComponent<UIElement>().RequestHide();
        buttonStatsTemplate.GetComponent<UIElement>().RequestHide();

        // Setup fields outside the loop.
        numTiers = (levelDefs.Max(l => l.Value.tier)) + 1;
        Vector3[] buttonPositions = new Vector3[numTiers];
        bool indicateCoinsLocked = false;
        for (int i = 0; i < numTiers; i++)
        {
            // Each tier's first column starts 4.5 units left of its tier offset; with tierWidth 8,
            // tier 1 starts at x 3.5.
            buttonPositions[i] = new Vector3((i * tierWidth) - 4.5f, buttonYStart,
                                             levelButtonsParent.transform.position.z);
            levelButtons.Add(new List<UIElement>());
        }
        int coinsAvailable = 0;
        try
        {
            // If reading coins throws, coinsAvailable stays 0 and every priced level counts as
            // unaffordable.
            coinsAvailable = CoinsManager.GetTotalCoins();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Iterate on all level definitions and instantiate a button for each.
        foreach (KeyValuePair<string, LevelDefinition<string>> keyValuePair in levelDefs.OrderBy(l => l.Value.cost))
        {
            // Figure out where to put the button.
            int tier = keyValuePair.Value.tier;
            Vector3 buttonPosition = buttonPositions[tier];

            // Instantiate button.
            GameObject buttonObject = Instantiate(buttonTemplate.gameObject, buttonPosition, Quaternion.identity) as GameObject;
            UIButton button = buttonObject.GetComponent<UIButton>();
            buttonObject.transform.parent = levelButtonsParent;
            buttonObject.name = keyValuePair.Value.name;
            button.gameDatabaseValue = keyValuePair.Key;
            button.transform.position = buttonPosition;
            button.InitUI();
            button.Show();

            // Instantiate Stats button.
            GameObject buttonStatsObject = Instantiate(buttonStatsTemplate.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            UILabel buttonStats = buttonStatsObject.GetComponent<UILabel>();
            buttonStatsObject.transform.parent = buttonObject.transform;
            buttonStatsObject.name = keyValuePair.Value.name + "_Stats";
            // The stats label sits buttonStatsYOffset below its button and 0.3 lower in z.
            buttonStatsObject.transform.position = new Vector3(buttonPosition.x, buttonPosition.y - buttonStatsYOffset,
                                                               buttonPosition.z - .3f);
            buttonStats.InitUI();

            // Add to button list for tier.
            levelButtons[tier].Add(button);

            // Calculate the next button position here.
            buttonPositions[tier].y -= buttonYSpacing;

            // Reset button position if reach to bottom of screen.
            if (buttonPositions[tier].y < -3f)
            {
                buttonPositions[tier].x += 7f;
                buttonPositions[tier].y = buttonYStart;
            }

            // Check to see if it's a "Coming Soon" button.
            if (keyValuePair.Value.name.Contains("Soon"))
            {
                button.TextValue = "Coming Soon";
                button.onPressedMessage = "soon";
                button.activateEffects = new List<UIEffect>();
            }

            // Check to see if level is locked.
            else if ((keyValuePair.Value.cost > 0) && !ItemPurchased(button.gameDatabaseValue))
            {
                string s = "{" + keyValuePair.Value.cost;
                button.onPressedMessage = "PurchaseLevel";
                buttonStats.RequestHide();

                // Show Padlock icon if need more coins.
                if (keyValuePair.Value.cost > coinsAvailable)
                {
                    if (indicateCoinsLocked)
                    {
                        // First throws if the template has no child element named "Locked".
                        button.ChildElements.Where(e => e.name == "Locked").First().Show();
                        s = "  Locked";
                    }
                    indicateCoinsLocked = true;
                }

                button.TextValue = s;
            }

            // Check to see if it's a level the user and play, just display stats.
            else
            {
                string highScoreKey = button.gameDatabaseValue + "_HighScore";
                button.TextValue = keyValuePair.Value.name;
                button.onPressedMessage = "LevelSelected";

                // Check to see if it's a coming soon level.
                if (keyValuePair.Value.name.Contains("Soon"))
                {
                    button.onPressedMessage = "soon";
                    button.activateEffects = new List<UIEffect>();
                }

                int highscore;
                // The score label appears only when a high score is stored under
                // "<level>_HighScore"; otherwise it stays hidden.
                if (GameDatabase.Instance.TryGetValue(highScoreKey, out highscore))
                {
                    string statsText = "Top Score: " + highscore + "!";
                    buttonStats.TextValue = statsText;
                    buttonStats.Show();
                }
                else
                {
                    buttonStats.RequestHide();
                }
            }
        }
    }

    protected void DestroyLevelButtons()
    {
        // Looks the parent up by name, so it still works after levelButtonsParent has been
        // replaced.
        Transform t = transform.FindChild("LevelButtons");
        if (t != null)
        {
            Destroy(t.gameObject);
        }
        if (levelButtons != null)
        {
            levelButtons.Clear();
        }
    }

    private void ShowTierTitle()
    {
        tierTitle.TextValue = tierNames[selectedTier];
        tierTitle.Show();
    }

    private void HideTierTitle()
    {
        tierTitle.TextValue = tierNames[selectedTier];
        tierTitle.RequestHide();
    }

    private void DisableInputForAllTiers()
    {
        // No tier has index -1, so every level button, the back button and the buy button lose
        // input.
        ActivateInputForTier(-1);
    }

    private void ActivateInputForTier(int tierToActivate)
    {
        // Enables input only for buttons in the given tier. The back and buy buttons accept input
        // only when some tier is active, so they stay inactive while scrolling.
        for (int tier = 0; tier < levelButtons.Count; tier++)
        {
            bool doActivate = tier == tierToActivate;
            foreach (UIElement uiElement in levelButtons[tier])
            {
                uiElement.AllowInput = doActivate;
            }
        }
        bool allowBackButtonInput = tierToActivate >= 0;
        backButton.AllowInput = allowBackButtonInput;
        buyButton.AllowInput = allowBackButtonInput;
    }

    /// <summary>
    /// Deserializes the full landscape definition but keeps only its header fields, with level set
    /// to "Header". On any exception it logs the error and returns null.
    /// </summary>
    protected static LevelDefinition<string> LoadLevelHeader(TextAsset textAsset)
    {
        try
        {
            // Deserialize the level definition file.
            LevelDefinitionSplineLandscape def =
                Serializer.Deserialize<LevelDefinitionSplineLandscape>(textAsset.text);

            // Create a LevelDefinition that just contains header (none-level) information.
            LevelDefinition<string> mainLevelDefinition = new LevelDefinition<string>
                                                              {
                                                                  cost = def.cost,
                                                                  description = def.description,
                                                                  level = "Header",
                                                                  name = def.name,
                                                                  sort = def.sort,
                                                                  tier = def.tier
                                                              };
            return mainLevelDefinition;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            return null;
        }
    }

    #endregion

    #region Purchase Methods

    /// <summary>
    /// Reads the bool stored under "&lt;item&gt;_Purchased" and treats a missing key as not
    /// purchased.
    /// </summary>
    protected bool ItemPurchased(string itemDatabaseValue)
    {
        string itemDatabaseKey = itemDatabaseValue + "_Purchased";
        bool itemPurchased;
        if (!GameDatabase.Instance.TryGetValue(itemDatabaseKey, out itemPurchased))
        {
            itemPurchased = false;
        }
        return itemPurchased;
    }

    protected int GetItemCost(string itemName)
    {
        return testItemCost;
    }

    /// <summary>
    /// Coins are checked only when PurchaseLevel is pressed, not here. An already purchased item
    /// returns false without charging; otherwise the flag is set, coins are subtracted, and the
    /// database is saved.
    /// </summary>
    protected bool PurchaseItem(string itemDatabaseValue)
    {
        int itemCost = levelDefs[itemDatabaseValue].cost;
        if (ItemPurchased(itemDatabaseValue))
        {
            return false;
        }
        string itemDatabaseKey = itemDatabaseValue + "_Purchased";
        GameDatabase.Instance.SetValue(itemDatabaseKey, "true");
        CoinsManager.SubtractCoins(itemCost);
        GameDatabase.Instance.Save();
        return true;
    }

    #endregion
}

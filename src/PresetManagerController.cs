/*
 * Builds the preset list screen from the preset list saved on the device. On Awake each preset
 * gets a card under ListContentGO: a card whose preset Id already matches is reused, and otherwise
 * one is instantiated from presetCardPrefab. The same list is then handed to the Purchaser. Later
 * calls rebind or redraw the cards in place, using new preset objects, a price table keyed on
 * preset Id, or a redraw 1.5 s after a purchase is recorded in PlayerPrefs. Selection, rewarded
 * ads and purchases are forwarded to ViewController and Purchaser, and Flurry events mark the
 * screen opening and closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.View;
using launchpadunity.Assets.Scripts.Model;
using FlurrySDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using launchpadunity.utils;

public class PresetManagerController : MonoBehaviour {

    private const string CHECK_INTERNET = "Check your internet connection";

	public GameObject ListContentGO;
    public GameObject ViewControllerGO;
    public GameObject PurchaseControllerGO;
    public GameObject presetCardPrefab;

    private Purchaser purchaseController;

    public GameObject NetNotificationTextGO;
    private Text netNotificationText;
    public Color ErrorTextColor;

    public ViewController viewController;

    public GameObject ExitButtonGO;

    /// <summary>
    /// When this is true on Awake, the exit button is hidden and the flag is cleared, so it affects
    /// only that one Awake; otherwise the exit button is shown.
    /// </summary>
    public bool ErrorWithCurrentPreset;

    public const int PURCHASED = 1;

    // Use this for initialization
    void Awake () {
        // Both controllers must be fetched before AddPresetsToList, because each new card compares
        // its preset's Id with viewController.preset.Id.
        purchaseController = PurchaseControllerGO.GetComponent<Purchaser>();
        viewController = ViewControllerGO.GetComponent<ViewController>();

        netNotificationText = NetNotificationTextGO.GetComponent<Text>();
        netNotificationText.text = string.Empty;

        if (ErrorWithCurrentPreset)
        {
            ErrorWithCurrentPreset = false;
            ExitButtonGO.SetActive(false);
        }
        else
        {
            ExitButtonGO.SetActive(true);
        }

        List<Preset> presetsList = ResourceManager.LoadPresetListBackup();

        AddPresetsToList(presetsList);

        // A NullReferenceException raised while the Purchaser handles the list is discarded, so
        // the cards built above stay on screen either way.
        try
        {
            purchaseController.OnPresetListChanged(presetsList);
        }
        catch (NullReferenceException)
        {            
        }
	}

    void OnDisable()
    {
        Flurry.LogEvent("preset manager. x btn pressed");
    }

    void OnEnable()
    {
        Flurry.LogEvent("screen. preset manager");
    }

    public void LogEventButtonPressed() {
        Flurry.LogEvent("launchpad. preset manager btn pressed");
    }

    public void ShowInternetError()
    {
        // The colour stays ErrorTextColor; HideNetNotfication clears only the text, after 3
        // seconds.
        netNotificationText.text = PresetManagerController.CHECK_INTERNET;
        netNotificationText.color = ErrorTextColor;

        StartCoroutine(HideNetNotfication(3f));
    }

    private IEnumerator HideNetNotfication(float delay)
    {
        yield return new WaitForSeconds(delay);

        netNotificationText.text = string.Empty;
    }

    /// <summary>
    /// Each preset gets a card created or updated, and its preview and icon files are checked on
    /// disk, where a missing file is only logged. Then every card is rebound to the matching preset
    /// object from this list. Example: a card for Id 5 already exists, so AddPresetToList redraws
    /// it with its old preset, and RefreshExistingItemsInListWithNewPresets then assigns the new Id
    /// 5 object and redraws it again.
    /// </summary>
    private void AddPresetsToList(List<Preset> presetsList)
    {
        foreach (Preset preset in presetsList)
        {
            Debug.Log("preset: " + preset.PresetName);

            GameObject presetCard = AddPresetToList(preset);
            Image bg = presetCard.GetComponent<Image>();

            //Preview
            if (!String.IsNullOrEmpty(preset.PreviewUrl))
            {
                string previewShortName = ResourceManager.GetShortNameFromUrl(preset.PreviewUrl);
                if (!PresetManagerController.PreviewExists(previewShortName))
                {
                    Debug.Log("Preview not found: " + previewShortName);
                }
            }
            
            //Icon
            if (preset.Icon != null)
            {
                string shortName = ResourceManager.GetShortNameFromUrl(preset.Icon);
                if (!PresetManagerController.IconExists(shortName))
                {
                    if (shortName != null)
                    {
                        string iconUrl = preset.Icon;
                        Debug.Log("Icon not found: " + iconUrl);
                    }
                }
            }
        }

        RefreshExistingItemsInListWithNewPresets(presetsList);
    }
        
    /// <summary>
    /// Cards are matched by preset Id, not by object, so a call for an Id that already has a card
    /// only redraws it and leaves its preset, current marker and sprite unchanged.
    /// </summary>
    private GameObject AddPresetToList(Preset preset)
    {
        GameObject presetCard = GetPresetCardIfExists(preset);
        if (presetCard != null)
        {
            presetCard.GetComponent<PresetCard>().UpdateView();
            return presetCard;
        }


        GameObject newPresetCard = Instantiate(presetCardPrefab, ListContentGO.transform);

        newPresetCard.GetComponent<PresetCard>().preset = preset;

        newPresetCard.GetComponent<PresetCard>().CheckCurrentPreset(preset.Id == viewController.preset.Id);
        newPresetCard.GetComponent<PresetCard>().UpdateView();

        // The background sprite is loaded from the cover file only if that file is on disk;
        // otherwise the prefab's own sprite stays.
        if (preset.Icon != null)
        {
            string iconFilename = ResourceManager.GetFullNameForCover(ResourceManager.GetShortNameFromUrl(preset.Icon));

            if (System.IO.File.Exists(iconFilename))
            {
                newPresetCard.GetComponent<Image>().sprite = IMG2Sprite.LoadNewSprite(iconFilename, 100f);
            }
        }

        return newPresetCard;
    }

    public void OnPresetSelected(Preset preset)
    {
        viewController.ChangePreset(preset);
    }

    public void OnShowRewarded(Action onReward, Action onError)
    {
        viewController.ShowRewarded(onReward, onError);
    }

    /// <summary>
    /// Linear scan that returns the first child whose card has the same Id, or null. Every child of
    /// ListContentGO must carry a PresetCard with a preset set, since both are dereferenced.
    /// </summary>
    private GameObject GetPresetCardIfExists(Preset preset)
    {
        for (int i = 0; i < ListContentGO.transform.childCount; i++)
        {
            GameObject presetCard = ListContentGO.transform.GetChild(i).gameObject;
            if (presetCard.GetComponent<PresetCard>().preset.Id == preset.Id)
            {
                return presetCard;
            }
        }
        return null;
    }

    /// <summary>
    /// The inner loop does not stop at a match, so if the list holds Id 3 twice the card gets the
    /// later entry. Cards with no match keep their preset, and every card is redrawn.
    /// </summary>
    public void RefreshExistingItemsInListWithNewPresets(List<Preset> presetList)
    {
        for (int i = 0; i < ListContentGO.transform.childCount; i++)
        {
            PresetCard card = ListContentGO.transform.GetChild(i).GetComponent<PresetCard>();

            for (int j = 0; j < presetList.Count; j++)
            {
                if (presetList[j].Id == card.preset.Id)
                {
                    card.preset = presetList[j];
                }
            }

            card.UpdateView();
        }
    }

    public void RefreshExistingItemsInList()
    {
        for (int i = 0; i < ListContentGO.transform.childCount; i++)
        {
            PresetCard card = ListContentGO.transform.GetChild(i).GetComponent<PresetCard>();

            card.UpdateView();
        }
    }

    /// <summary>
    /// Cards whose Id is missing from the dictionary keep their current price text.
    /// </summary>
    public void RefreshPrices(Dictionary<int, string> presetPrices)
    {
        for (int i = 0; i < ListContentGO.transform.childCount; i++)
        {
            PresetCard card = ListContentGO.transform.GetChild(i).GetComponent<PresetCard>();

            if (presetPrices.ContainsKey(card.preset.Id))
            {
                card.textPrice.text = presetPrices[card.preset.Id];
            }
        }
    }

    public void OnPurchaseButtonPressed(Preset preset)
    {
        purchaseController.BuyProductID(preset.PurchaseId);
    }

    public void OnPurchaseSucceed(string purchaseId)
    {
        Debug.Log("WE HAVE BOUGHT: " + purchaseId);

        // The purchase id itself is the key. Save writes PlayerPrefs to disk right away instead of
        // waiting for the application to quit.
        PlayerPrefs.SetInt(purchaseId, PresetManagerController.PURCHASED);
        PlayerPrefs.Save();

        // The coroutine runs on viewController rather than on this component, so the delayed
        // refresh is not stopped if the preset manager's GameObject is deactivated in the
        // meantime.
        viewController.StartCoroutine(StartRefreshing());
    }

    private IEnumerator StartRefreshing()
    {
        yield return new WaitForSeconds(1.5f);

        RefreshExistingItemsInList();
    }

    /// <summary>
    /// File.Exists returns false instead of throwing when the resolved path is null or invalid.
    /// </summary>
    public static bool IconExists(string shortName)
    {
        string fullName = ResourceManager.GetFullNameForCover(shortName);
        return System.IO.File.Exists(fullName);
    }

    public static bool PreviewExists(string shortName)
    {
        string fullName = ResourceManager.GetFullNameForPreview(shortName);
        return System.IO.File.Exists(fullName);
    }
}

/*
 * Builds the object trees of the app's two scenes in code, with the references and event wiring a
 * saved scene would hold. Register finds the asset folder by walking up from the program's
 * directory, points the player's data paths at it, and registers a builder for each scene index.
 * Each builder creates objects through the Make, Label and MakeSlider helpers and fills the
 * scripts' fields. Reusable subtrees become prefabs through Host.MakePrefab. Dialogs, panels and
 * indicators are built and then deactivated, so they start hidden until a script or a command
 * shows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using launchpadunity.Assets.Scripts.View;
using launchpadunity.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The app's two scenes as the editor would have saved them: objects, names, components, references and
    /// event wiring. Scene 0 loads the data, scene 1 is the pad screen.
    /// </summary>
    public static class Scenes
    {
        /// <summary>Points the player at the data under src/ and registers both scenes.</summary>
        public static void Register()
        {
            // Throws DirectoryNotFoundException when no ancestor of the program's directory holds
            // src/launchpadunity/Assets.
            string assets = FindAssets();
            // Both player paths point inside the asset folder, so scripts reading streaming assets
            // or resources find the app's files there.
            Application.streamingAssetsPath = Path.Combine(assets, "StreamingAssets");
            Application.resourcesPath = Path.Combine(assets, "Resources");
            // Registers one builder per scene index rather than building anything now.
            Host.RegisterScene(0, BuildLoadingScene);
            Host.RegisterScene(1, BuildPadScene);
        }

        private static string FindAssets()
        {
            // Returns the first match found going upward from the base directory, so the program
            // can start from any output folder below the repository root.
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string assets = Path.Combine(dir.FullName, "src", "launchpadunity", "Assets");
                if (Directory.Exists(assets)) return assets;
            }
            throw new DirectoryNotFoundException("src/launchpadunity/Assets");
        }

        private static void BuildLoadingScene()
        {
            // Scene 0 has two root objects; the second carries two components on one GameObject.
            Make("Loading", null).AddComponent<LoadingSceneMainScript>();
            GameObject flurry = Make("FlurryService", null);
            flurry.AddComponent<FlurryServiceScript>();
            flurry.AddComponent<NotificationHelper>();
        }

        private static void BuildPadScene()
        {
            // The controller comes first because many later parts receive it or its GameObject as
            // a reference; everything visible goes under a single Canvas.
            var vc = Make("ViewController", null).AddComponent<ViewController>();
            Transform canvas = Make("Canvas", null).transform;
            // The listener object sits at the root, outside the canvas, and reaches the controller
            // through viewControllerHolder.
            Make("AudioListener", null).AddComponent<AudioBufferSync>().viewControllerHolder = vc.gameObject;

            vc.PresetNameLabelGO = Label("PresetName", canvas, string.Empty).gameObject;
            vc.bpmLabel = Label("BpmLabel", canvas, string.Empty).gameObject;
            vc.bpmIndicatorGO = Make("BeatLight", canvas).AddComponent<Image>().gameObject;
            vc.rightPanelGO = Make("RightPanel", canvas);
            // These sprites carry only a name; see Sprite at the bottom of the file.
            vc.shopBucketSprite = Sprite("shop_bucket");
            vc.LoopActiveSprite = Sprite("loop_active");
            vc.LoopWaitingSprite = Sprite("loop_waiting");

            // The grid is 440×440 at local (20, 20), with the layout group and the merger on the
            // same object the controller gets as launchpadGrid.
            GameObject grid = Make("Grid", canvas, 440, 440, 20, 20);
            grid.AddComponent<GridLayoutGroup>();
            grid.AddComponent<GridLayoutMerger>();
            vc.launchpadGrid = grid;
            vc.padPrefab = PadPrefab();

            vc.volumeHorLayout = Make("Meters", canvas);
            vc.volumeContainerPrefab = MeterPrefab();
            vc.MixerVolumePanelGO = Make("MixerVolumes", canvas);
            // Volume sliders range 0..1 starting at 1; filter sliders range -1..1 starting at the
            // centre, 0.
            vc.MixerVolumeSliderPrefab = Prefab(MakeSlider("ChannelVolume", null, 0, 1, 1).gameObject);
            vc.MixerFilterPanelGO = Make("MixerFilters", canvas);
            vc.MixerFilterSliderPrefab = Prefab(MakeSlider("ChannelFilter", null, -1, 1, 0).gameObject);
            Slider master = MakeSlider("MasterVolume", canvas, 0, 1, 1);
            // A persistent void listener, as the editor would save it: OnVolumeSliderMoved
            // receives no argument from the event.
            UnityEventTools.AddVoidPersistentListener(master.onValueChanged, vc.OnVolumeSliderMoved);
            vc.masterVolumeSlider = master.gameObject;

            // The FX toggle is yellow when active and white otherwise, and calls the controller on
            // each change of state.
            var fx = Make("FxButton", canvas).AddComponent<MyToggleButton>();
            Label("Text", fx.transform, "FX");
            fx.activeColor = Color.yellow;
            fx.inactiveColor = Color.white;
            fx.onActivate = Event(vc.OnFxButtonActivate);
            fx.onDeactivate = Event(vc.OnFxButtonDeactivate);

            // This PlayPauseScript serves as the mute toggle: the active state shows sound_off and
            // mutes smoothly, and the inactive state shows sound_on and unmutes.
            var mute = Make("MuteButton", canvas).AddComponent<PlayPauseScript>();
            Make("Icon", mute.transform).AddComponent<Image>();
            mute.activeImg = Sprite("sound_off");
            mute.inactiveImg = Sprite("sound_on");
            mute.onActivate = Event(() => vc.SmoothMute(true));
            mute.onDeactivate = Event(() => vc.SmoothMute(false));

            // RecordTime is shared: the controller holds its GameObject and the record button
            // holds its Text. It starts at 00:00:00.
            Text recordTime = Label("RecordTime", canvas, "00:00:00");
            vc.recordTimeLabel = recordTime.gameObject;
            var record = Make("RecordButton", canvas).AddComponent<RecordButton>();
            Make("Icon", record.transform).AddComponent<Image>();
            record.recText = recordTime;
            record.activeColor = Color.red;
            record.inactiveColor = Color.white;
            record.onActivate = Event(vc.OnRecordStart);
            record.onDeactivate = Event(vc.OnRecordStop);
            // The saving spinner starts hidden and turns at speed 180.
            GameObject spinner = Make("SavingSpinner", canvas);
            spinner.AddComponent<ProgressBarRotate>().speed = 180;
            spinner.SetActive(false);
            // The two lists hand the controller the spinner and the record button respectively.
            vc.recActivateList = new List<GameObject> { spinner };
            vc.recDeactivateList = new List<GameObject> { record.gameObject };

            XYZone(canvas, vc);
            // The toast starts hidden and carries the message about a missing video.
            GameObject toast = Label("Toast", canvas, "No video available, try again later").gameObject;
            toast.SetActive(false);
            vc.Toast = toast;

            // The yes/no dialog is built before the record dialog because the record dialog keeps
            // a reference to it.
            DDialogScript yesNo = YesNoDialog(canvas);
            vc.RecDialogGO = RecordDialog(canvas, vc, yesNo);
            vc.ListRecordsButton = RecordsButton(canvas, vc);
            // The path PlayRecDialog/X must match the names RecordDialog gives; if either is
            // renamed, Find returns null and GetComponent throws. The added listener joins the X's
            // hide-dialog listener, so closing also animates the records button.
            vc.RecDialogGO.transform.Find("PlayRecDialog/X").GetComponent<RecDialogXScript>().onClickCustom.AddListener(vc.ListRecordsButton.Animate);
            PresetStore(canvas, vc);
            vc.RateUsDialogScript = RateUsDialog(canvas);
            GdprPanel(canvas, vc);
            // As the last sibling, the yes/no dialog draws above every other canvas child,
            // including those added after it was built.
            yesNo.transform.SetAsLastSibling();
        }

        // --- pads, meters and the XY zone

        private static GameObject PadPrefab()
        {
            // A pad is an image with a non-interactable slider and an empty text label; the slider
            // only displays its 0..1 value.
            GameObject pad = Make("Pad", null);
            pad.AddComponent<Image>();
            Slider slider = MakeSlider("Slider", pad.transform, 0, 1, 0);
            slider.interactable = false;
            Label("Text", pad.transform, string.Empty);
            return Prefab(pad);
        }

        private static GameObject MeterPrefab()
        {
            GameObject meter = Make("Meter", null);
            // A meter holds one read-only level slider from 0 to 1.
            MakeSlider("Level", meter.transform, 0, 1, 0).interactable = false;
            return Prefab(meter);
        }

        private static void XYZone(Transform canvas, ViewController vc)
        {
            // The zone is 300×300 at local (900, 100), with three child markers and an Image on
            // the zone itself.
            GameObject zone = Make("XYZone", canvas, 300, 300, 900, 100);
            var xy = zone.AddComponent<XYTouchZone>();
            zone.AddComponent<Image>();
            xy.dot = Make("Dot", zone.transform);
            xy.verticalLine = Make("VerticalLine", zone.transform);
            xy.horizontalLine = Make("HorizontalLine", zone.transform);
            // The field name keeps its spelling; the zone reaches the controller through this
            // GameObject.
            xy.viewContorllerGO = vc.gameObject;
            // A new material named xy_vfx, with an amplitude of 1 on both axes.
            xy.matVFX = new Material { name = "xy_vfx" };
            xy.vfxAmpX = 1;
            xy.vfxAmpY = 1;
        }

        // --- dialogs and the records list

        private static DDialogScript YesNoDialog(Transform canvas)
        {
            GameObject dialog = Make("YesNoDialog", canvas);
            var script = dialog.AddComponent<DDialogScript>();
            Label("Message", dialog.transform, string.Empty);
            // The message and both answer labels start empty; each answer's button calls its own
            // handler on the dialog script.
            Label("Positive", dialog.transform, string.Empty).gameObject.AddComponent<Button>().onClick.AddListener(script.OnPositiveButtonPressed);
            Label("Negative", dialog.transform, string.Empty).gameObject.AddComponent<Button>().onClick.AddListener(script.OnNegativeButtonPressed);
            dialog.SetActive(false);
            return script;
        }

        private static GameObject RecordDialog(Transform canvas, ViewController vc, DDialogScript yesNo)
        {
            // The hidden record dialog holds a saving message and a PlayRecDialog panel. The panel
            // contains a player for the new take, a name field with a warning, progress
            // indicators, save and share buttons, and a close X; RecordDialogScript gets a
            // reference to each.
            GameObject dialog = Make("RecordDialog", canvas);
            var script = dialog.AddComponent<RecordDialogScript>();
            script.ddialogGO = yesNo.gameObject;
            script.savingMessage = Label("SavingMessage", dialog.transform, "Saving...").gameObject;
            Transform play = Make("PlayRecDialog", dialog.transform).transform;
            script.playRecDialog = play.gameObject;

            GameObject player = Make("AudioPlayer", play);
            AudioSource source = player.AddComponent<AudioSource>();
            PlayerViews(player);
            // PlayerViews created the PlayPause child, so this lookup succeeds; the button then
            // watches this player's AudioSource.
            var playPause = player.transform.Find("PlayPause").GetComponent<PlayPauseButtonScript>();
            playPause.monitoringAudioSource = source;
            // Assigning onPause replaces the event PlayerViews wired to AudioPlayerScript.Stop
            // with one that stops the source directly; onPlay keeps its listener to
            // AudioPlayerScript.Play.
            playPause.onPause = Event(source.Stop);
            // The PlayRecordScript goes on the player object, while the button that calls it goes
            // on the Play label.
            Label("PlayButton", player.transform, "Play").gameObject.AddComponent<Button>().onClick.AddListener(player.AddComponent<PlayRecordScript>().OnPlayBtnPress);
            script.audioPlayer = player;

            GameObject input = Make("NameInput", play);
            input.AddComponent<InputField>();
            Label("Text", input.transform, string.Empty);
            // The name warning starts hidden and shakes with amount 10.
            Text warning = Label("warning", input.transform, "Enter a name");
            warning.gameObject.AddComponent<ShakeAnim>().amount = 10;
            warning.gameObject.SetActive(false);
            script.RecordNameInputField = input;

            GameObject progress = Make("ProgressBar", play);
            progress.AddComponent<ProgressBarRotate>().speed = 180;
            progress.SetActive(false);
            script.ProgressBarGO = progress;
            // Saving progress runs from 0 to 100, the same range a SavingProgressListener is
            // given.
            Slider saving = MakeSlider("SavingProgress", play, 0, 100, 0);
            saving.gameObject.SetActive(false);
            script.SavingProgressSliderGO = saving.gameObject;

            GameObject save = Label("SaveButton", play, "Save").gameObject;
            save.AddComponent<Image>();
            save.AddComponent<Button>().onClick.AddListener(script.OnSaveButtonPressed);
            save.AddComponent<SaveButtonColorScript>().savedColor = Color.green;
            script.SaveButtonGO = save;
            GameObject share = Label("ShareButton", play, "Share").gameObject;
            share.AddComponent<Button>().onClick.AddListener(vc.ShareLastSavedTrack);
            script.SharingBtn = share;

            GameObject x = Make("X", play);
            var close = x.AddComponent<RecDialogXScript>();
            close.recDialogGO = dialog;
            close.ViewController = vc;
            // The X's custom click hides the whole dialog; BuildPadScene later adds the records
            // button's animation to this same event.
            close.onClickCustom = Event(() => dialog.SetActive(false));
            script.RecDialogXScriptGO = x;
            // The dialog starts hidden.
            dialog.SetActive(false);
            return dialog;
        }

        /// <summary>The views of one player: name, length, a seek slider, play/pause, share and delete.</summary>
        private static AudioPlayerScript PlayerViews(GameObject player)
        {
            // Used by both the record dialog and the records-list row. Callers rely on the child
            // name PlayPause, and the record dialog overwrites onPause.
            var audio = player.AddComponent<AudioPlayerScript>();
            audio.SongNameTextGO = Label("SongName", player.transform, string.Empty).gameObject;
            audio.SongLengthTextGO = Label("SongLength", player.transform, string.Empty).gameObject;
            Slider seek = MakeSlider("Seek", player.transform, 0, 1, 0);
            // Moving the seek slider passes its new 0..1 value to SetPosition.
            seek.onValueChanged.AddListener(audio.SetPosition);
            audio.SliderGO = seek.gameObject;
            var playPause = Make("PlayPause", player.transform).AddComponent<PlayPauseButtonScript>();
            Make("Icon", playPause.transform).AddComponent<Image>();
            playPause.spritePlay = Sprite("play");
            playPause.spritePause = Sprite("pause");
            // Each Event call makes a fresh UnityEvent with one listener, so assigning one
            // replaces any earlier event in that field.
            playPause.onPlay = Event(audio.Play);
            playPause.onPause = Event(audio.Stop);
            audio.PlayPauseButtonGO = playPause.gameObject;
            return audio;
        }

        private static ListRecordsButtonScript RecordsButton(Transform canvas, ViewController vc)
        {
            // The button script gets both the controller's GameObject and the controller itself,
            // plus the canvas as Parent; the list prefab is built once, here.
            GameObject button = Make("RecordsButton", canvas);
            var script = button.AddComponent<ListRecordsButtonScript>();
            button.AddComponent<Button>().onClick.AddListener(script.OnClickRecListBtn);
            Make("Icon", button.transform).AddComponent<Image>();
            script.ViewControllerGO = vc.gameObject;
            script.controller = vc;
            script.Parent = canvas;
            script.listViewPrefab = RecordsListPrefab();
            return script;
        }

        /// <summary>Five parents up from a row's player is the canvas that holds the yes/no dialog.</summary>
        private static GameObject RecordsListPrefab()
        {
            // The list prefab holds a back-key catcher, a close X, a hidden empty-state label, one
            // AudioSource shared by all rows, and a Viewport/Content area whose RectTransform goes
            // to the adapter.
            GameObject list = Make("RecordsList", null);
            var adapter = list.AddComponent<BasicListAdapter>();
            list.AddComponent<BackButtonCatcherScript>();
            Label("X", list.transform, "X").gameObject.AddComponent<Button>();
            GameObject noTracks = Label("NoTracks", list.transform, "No tracks recorded yet").gameObject;
            noTracks.SetActive(false);
            adapter.NoTracksRecordedTextGO = noTracks;
            GameObject global = Make("GlobalAudio", list.transform);
            global.AddComponent<AudioSource>();
            GameObject content = Make("Content", Make("Viewport", list.transform).transform);
            // The casts to RectTransform rely on Make giving every object a RectTransform.
            adapter._Params.Content = (RectTransform)content.transform;

            // The row template lives inside the list, starts inactive, and is handed to the
            // adapter as itemPrefab.
            GameObject row = Make("Row", list.transform);
            GameObject player = Make("APListPref", row.transform);
            player.AddComponent<AudioSource>();
            AudioPlayerScript audio = PlayerViews(player);
            // Every row's player points at the list's single GlobalAudio object.
            audio.globalAudioSourceHolder = global;
            // Rows add Share and Delete on top of the views PlayerViews builds.
            Label("Share", player.transform, "Share").gameObject.AddComponent<Button>().onClick.AddListener(audio.ShareBtnPressed);
            Label("Delete", player.transform, "Delete").gameObject.AddComponent<Button>().onClick.AddListener(audio.DeleteBtnPressed);
            row.SetActive(false);
            adapter._Params.itemPrefab = (RectTransform)row.transform;
            return Prefab(list);
        }

        private static RateUsDialogScript RateUsDialog(Transform canvas)
        {
            GameObject dialog = Make("RateUsDialog", canvas);
            // Three answers are wired to the script's handlers; the dialog starts hidden, and its
            // script is returned for the controller to hold.
            var script = dialog.AddComponent<RateUsDialogScript>();
            Label("Message", dialog.transform, "Do you like the app? Rate us!");
            Label("Never", dialog.transform, "Never").gameObject.AddComponent<Button>().onClick.AddListener(script.OnNeverBtnPressed);
            Label("Later", dialog.transform, "Later").gameObject.AddComponent<Button>().onClick.AddListener(script.OnLaterBtnPressed);
            Label("Rate", dialog.transform, "Rate").gameObject.AddComponent<Button>().onClick.AddListener(script.OnRateBtnPressed);
            dialog.SetActive(false);
            return script;
        }

        private static void GdprPanel(Transform canvas, ViewController vc)
        {
            GameObject panel = Make("GdprPanel", canvas);
            Label("Message", panel.transform, "We use your data to show you personalised ads. Do you agree?");
            // Each answer reports the choice to the controller and then hides the panel itself.
            Label("Agree", panel.transform, "Agree").gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                vc.GDPRUserDecision(true);
                panel.SetActive(false);
            });
            Label("Decline", panel.transform, "Decline").gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                vc.GDPRUserDecision(false);
                panel.SetActive(false);
            });
            panel.SetActive(false);
            vc.gdprPanel = panel;
            // The privacy button sits on the canvas, outside the panel, so it stays active while
            // the panel is hidden.
            Label("PrivacyButton", canvas, "Privacy").gameObject.AddComponent<Button>().onClick.AddListener(vc.OnPPBtnClick);
        }

        // --- the preset store

        private static void PresetStore(Transform canvas, ViewController vc)
        {
            // Purchaser sits at the root, outside the canvas; it and the store panel each hold the
            // other's GameObject.
            GameObject purchaserGO = Make("Purchaser", null);
            var purchaser = purchaserGO.AddComponent<Purchaser>();
            vc.purchaserContoller = purchaserGO;

            GameObject store = Make("PresetManager", canvas);
            var manager = store.AddComponent<PresetManagerController>();
            purchaser.PresetManagerControllerGO = store;
            manager.ViewControllerGO = vc.gameObject;
            manager.PurchaseControllerGO = purchaserGO;
            // Cards are listed under Scroll/Content inside the store.
            manager.ListContentGO = Make("Content", Make("Scroll", store.transform).transform);
            manager.NetNotificationTextGO = Label("NetNotification", store.transform, string.Empty).gameObject;
            manager.ErrorTextColor = Color.red;
            GameObject exit = Label("ExitButton", store.transform, "X").gameObject;
            var exitScript = exit.AddComponent<PresetManagerExitButtonScript>();
            exitScript.ViewController = vc;
            exitScript.ParentPanel = store;
            // The exit script knows both the controller and the store panel it belongs to.
            exit.AddComponent<Button>().onClick.AddListener(exitScript.Click);
            manager.ExitButtonGO = exit;
            manager.presetCardPrefab = PresetCardPrefab();
            Label("RestoreButton", store.transform, "Restore purchases").gameObject.AddComponent<Button>().onClick.AddListener(purchaser.RestorePurchases);
            // The store starts hidden; the preset button's action is what shows it.
            store.SetActive(false);
            vc.PresetManagerGO = store;

            GameObject button = Make("PresetButton", canvas);
            var selector = button.AddComponent<PresetSelectorButton>();
            selector.button = button.AddComponent<Button>();
            selector.button.onClick.AddListener(selector.PressBtn);
            selector.arrowImg = Make("Arrow", button.transform).AddComponent<Image>();
            selector.iconImg = Make("Icon", button.transform).AddComponent<Image>();
            selector.txt = Label("Text", button.transform, "Presets");
            selector.ViewController = vc;
            // Opening the store logs the press, shows the panel and mutes smoothly, in that order.
            selector.action = Event(() =>
            {
                manager.LogEventButtonPressed();
                store.SetActive(true);
                vc.SmoothMute(true);
            });
            vc.PresetSelectorButton = selector;
        }

        private static GameObject PresetCardPrefab()
        {
            // A card holds four alternative layouts (download, use, buy, rewarded) plus a
            // "current" label, all built active; nothing here hides any of them.
            GameObject card = Make("PresetCard", null);
            card.AddComponent<Image>();
            var script = card.AddComponent<PresetCard>();
            // Each card has its own AudioSource for the demo.
            AudioSource demo = card.AddComponent<AudioSource>();

            Transform download = Make("layoutDownload", card.transform).transform;
            TitleAndInfo(download);
            Slider progress = MakeSlider("ProgressBar", download, 0, 1, 0);
            progress.interactable = false;
            // SliderFill.ValueChange runs with no argument whenever the progress value changes.
            UnityEventTools.AddVoidPersistentListener(progress.onValueChanged, progress.gameObject.AddComponent<SliderFill>().ValueChange);
            Label("ButtonMain", download, "Download").gameObject.AddComponent<Button>().onClick.AddListener(script.OnDownloadBtnPressed);

            Transform use = Make("layoutUse", card.transform).transform;
            Label("ButtonMain", use, "Use").gameObject.AddComponent<Button>().onClick.AddListener(script.OnSelectBtnPressed);

            Transform buy = Make("layoutBuy", card.transform).transform;
            TitleAndInfo(buy);
            var demoButton = Make("DemoPlayPause", buy).AddComponent<PlayPauseButtonScript>();
            Make("Icon", demoButton.transform).AddComponent<Image>();
            demoButton.spritePlay = Sprite("play");
            demoButton.spritePause = Sprite("pause");
            demoButton.monitoringAudioSource = demo;
            // On play, StopAllAsrc runs first and then this card's demo starts, since runtime
            // listeners run in the order they were added; on pause, only StopAllAsrc runs.
            demoButton.onPlay = Event(script.StopAllAsrc);
            demoButton.onPlay.AddListener(demo.Play);
            demoButton.onPause = Event(script.StopAllAsrc);
            // Unlike the other ButtonMain objects, the buy button is not a label; its price text
            // is a child, assigned to textPrice.
            GameObject buyButton = Make("ButtonMain", buy);
            buyButton.AddComponent<Button>().onClick.AddListener(script.OnBuyBtnPressed);
            Make("imageBuy", buyButton.transform).AddComponent<Image>();
            script.textPrice = Label("textPrice", buyButton.transform, string.Empty);

            Transform rewarded = Make("layoutRewarded", card.transform).transform;
            GameObject rewardedButton = Label("ButtonMain", rewarded, "Watch to unlock").gameObject;
            rewardedButton.AddComponent<Button>().onClick.AddListener(script.OnRewardedBtnPressed);
            // The rewarded counter uses TextMeshProUGUI, while every other label here uses Text.
            script.textRewardedCounter = Make("textRewardedCounter", rewarded).AddComponent<TextMeshProUGUI>();

            // The "current" marker is a plain label directly under the card.
            Label("layoutSelected", card.transform, "current");
            return Prefab(card);
        }

        private static void TitleAndInfo(Transform layout)
        {
            Transform info = Make("TitleAndInfo", layout).transform;
            Label("textTitle", info, string.Empty);
            Label("textBpm", info, string.Empty);
            Label("textSize", info, string.Empty);
        }

        // --- helpers

        private static GameObject Make(string name, Transform parent, float width = 100, float height = 100, float x = 0, float y = 0)
        {
            // Every object is sized width×height, 100×100 by default, at local (x, y).
            var go = new GameObject(name);
            // False keeps the given local values unchanged by the parent's transform; a null
            // parent puts the object at the root.
            go.transform.SetParent(parent, false);
            // The cast assumes new objects get a RectTransform; a plain Transform would throw
            // InvalidCastException.
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(width, height);
            rect.localPosition = new Vector3(x, y, 0);
            return go;
        }

        private static Text Label(string name, Transform parent, string text)
        {
            Text label = Make(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        private static Slider MakeSlider(string name, Transform parent, float min, float max, float value)
        {
            GameObject go = Make(name, parent);
            var slider = go.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            // Passing false sets the starting value without raising onValueChanged.
            slider.Set(value, false);
            // Every slider gets a Background and a Fill image child.
            Make("Background", go.transform).AddComponent<Image>();
            Make("Fill", go.transform).AddComponent<Image>();
            return slider;
        }

        /// <summary>
        /// A new sprite carrying only the given name; no image data is attached.
        /// </summary>
        private static Sprite Sprite(string name) => new Sprite { name = name };

        /// <summary>
        /// Callers keep the object the host returns, not the tree they built.
        /// </summary>
        private static GameObject Prefab(GameObject go) => Host.MakePrefab(go);

        private static UnityEvent Event(UnityAction action)
        {
            // Used wherever a script field expects an event with exactly one listener.
            var e = new UnityEvent();
            e.AddListener(action);
            return e;
        }
    }
}

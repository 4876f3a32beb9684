using System.IO;
using System.Linq;
using GDPR;
using GoogleMobileAds.Api;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        /// <summary>
        /// A card number is appended after "#", and the tests number cards from 1 to 4.
        /// </summary>
        private const string CARDS = "Canvas/PresetManager/Scroll/Content/PresetCard(Clone)#";

        public StoreTests()
        {
            Player.Fresh();
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_NOT_GDPR);
        }

        private static void OpenStore()
        {
            Player.StartToPadScreen();
            Player.Click("Canvas/PresetButton");
            Player.Seconds(0.5f);
            Assert.True(Player.Find("Canvas/PresetManager").activeSelf);
        }

        /// <summary>
        /// Single throws unless exactly one of the four layouts is active, so this also checks that
        /// a card is never in two states at once.
        /// </summary>
        private static string Layout(int card) =>
            new[] { "layoutDownload", "layoutUse", "layoutBuy", "layoutRewarded" }.Single(l => Player.Find(CARDS + card + "/" + l).activeSelf);

        [Fact]
        public void StoreShowsACardPerPresetInItsStateAndUseReloadsThePadScreen()
        {
            // Copies one shipped sample under the four td_ names, so card 2 finds all its files
            // and shows layoutUse.
            Directory.CreateDirectory(Path.Combine(Player.DataPath, "PresetsData"));
            foreach (string name in new[] { "td_loop_1.wav", "td_loop_2.wav", "td_shot_1.wav", "td_shot_2.wav" })
            {
                File.Copy(Path.Combine(Application.streamingAssetsPath, "PresetsData", "dh_shot_1.wav"), Path.Combine(Player.DataPath, "PresetsData", name));
            }
            OpenStore();
            Player.Seconds(1);

            // With the store open the master volume is below 0.01. The cards show use, use, buy
            // and rewarded, and only card 1 is marked as selected.
            Assert.True(Player.MasterVolume() < 0.01f);
            Assert.Equal(new[] { "layoutUse", "layoutUse", "layoutBuy", "layoutRewarded" }, Enumerable.Range(1, 4).Select(Layout));
            Assert.True(Player.Find(CARDS + "1/layoutSelected").activeSelf);
            Assert.False(Player.Find(CARDS + "2/layoutSelected").activeSelf);
            Assert.Equal(("Gold Funk", "bpm 100", "size 0.5MB"), (Player.Get<Text>(CARDS + "3/layoutBuy/TitleAndInfo/textTitle").text,
                Player.Get<Text>(CARDS + "3/layoutBuy/TitleAndInfo/textBpm").text, Player.Get<Text>(CARDS + "3/layoutBuy/TitleAndInfo/textSize").text));
            // Card 4 shows "x2" on its rewarded counter.
            Assert.Equal("x2", Player.Get<TMPro.TextMeshProUGUI>(CARDS + "4/layoutRewarded/textRewardedCounter").text);

            // Exit hides the store and brings the volume back above 0.99.
            Player.Click("Canvas/PresetManager/ExitButton");
            Player.Seconds(1);
            Assert.False(Player.Find("Canvas/PresetManager").activeSelf);
            Assert.True(Player.MasterVolume() > 0.99f);

            Player.Click("Canvas/PresetButton");
            Player.Seconds(0.5f);
            // Using card 2 loads "Techno Drive" and stores index 12 as the selected preset.
            Player.Click(CARDS + "2/layoutUse/ButtonMain");
            Player.Seconds(0.5f);
            Assert.Equal("Techno Drive", Player.Get<Text>("Canvas/PresetName").text);
            Assert.Equal(12, PlayerPrefs.GetInt(ViewController.SELECTED_PRESET_INDEX_ID));
        }

        [Fact]
        public void DownloadTakesTheZipOrItsBackupAndTellsWhenNothingAnswers()
        {
            // Two rewarded views are stored for "Chill Waves", so card 4 offers a download.
            PlayerPrefs.SetInt("Chill Waves" + PresetCard.PP_REWARDED_WATCHED_POSTFIX, 2);
            OpenStore();

            // With nothing served, the download shows the connection message, which clears after
            // about 3 seconds, and the card stays on download.
            Player.Click(CARDS + "2/layoutDownload/ButtonMain");
            Player.Until(() => Player.Get<Text>("Canvas/PresetManager/NetNotification").text.Length > 0);
            Assert.Equal("Check your internet connection", Player.Get<Text>("Canvas/PresetManager/NetNotification").text);
            Player.Seconds(3.1f);
            Assert.Equal(string.Empty, Player.Get<Text>("Canvas/PresetManager/NetNotification").text);
            Assert.Equal("layoutDownload", Layout(2));

            // With a google.com folder present and HTML served at the main address, the download
            // fails again and leaves no zip behind.
            Directory.CreateDirectory(Path.Combine(Player.WebRoot, "google.com"));
            Player.Serve("cdn.padsampler.example/zips/techno_drive.zip", System.Text.Encoding.UTF8.GetBytes("<html>moved</html>"));
            Player.Click(CARDS + "2/layoutDownload/ButtonMain");
            Player.Until(() => Player.Get<Text>("Canvas/PresetManager/NetNotification").text.Length > 0);
            Assert.Empty(Directory.GetFiles(Player.DataPath, "*.zip"));
            Assert.Equal("layoutDownload", Layout(2));
            File.Delete(Path.Combine(Player.WebRoot, "cdn.padsampler.example/zips/techno_drive.zip"));

            // A real zip at the mirror address completes the download through the backup path and
            // unpacks td_shot_2.wav.
            Player.Serve("mirror.padsampler.example/zips/techno_drive.zip", Player.SampleZip("td_loop_1.wav", "td_loop_2.wav", "td_shot_1.wav", "td_shot_2.wav"));
            Player.Click(CARDS + "2/layoutDownload/ButtonMain");
            Player.Until(() => Layout(2) == "layoutUse");
            Assert.True(File.Exists(Path.Combine(Player.DataPath, "PresetsData", "td_shot_2.wav")));
            Assert.True(Player.Printed("downloading ZIP backup"));

            // After one sample is removed and the host restarts, card 2 offers a download again,
            // and downloading restores the file.
            File.Delete(Path.Combine(Player.DataPath, "PresetsData", "td_loop_1.wav"));
            Host.Quit();
            Player.Restart();
            OpenStore();
            Player.Click(CARDS + "2/layoutDownload/ButtonMain");
            Player.Until(() => Layout(2) == "layoutUse");
            Assert.True(File.Exists(Path.Combine(Player.DataPath, "PresetsData", "td_loop_1.wav")));

            // When the main address answers, no backup is used. The progress bar shows while
            // downloading and hides once the card switches to use.
            Player.Serve("cdn.padsampler.example/zips/chill_waves.zip", Player.SampleZip("cw_loop_1.wav", "cw_loop_2.wav", "cw_shot_1.wav", "cw_shot_2.wav"));
            Player.ClearPrinted();
            Player.Click(CARDS + "4/layoutDownload/ButtonMain");
            Assert.True(Player.Find(CARDS + "4/layoutDownload/ProgressBar").activeSelf);
            Player.Until(() => Layout(4) == "layoutUse");
            Assert.False(Player.Printed("downloading ZIP backup"));
            Assert.False(Player.Find(CARDS + "4/layoutDownload/ProgressBar").activeSelf);
        }

        [Fact]
        public void PurchaseEndsUnpaidUnlessTheStoreMarksItPaid()
        {
            Player.StartToPadScreen();
            // A price of "$1,00" is shown as "$1".
            UnityPurchasing.Store.SetPrice("preset_gold_funk", "$1,00");
            Player.Click("Canvas/PresetButton");
            Player.Seconds(0.5f);
            Assert.Equal("$1", Player.Get<Text>(CARDS + "3/layoutBuy/ButtonMain/textPrice").text);

            Player.Click(CARDS + "3/layoutBuy/ButtonMain");
            Player.Seconds(2);
            Assert.True(Player.Printed("store: purchase of preset_gold_funk not paid"));
            Assert.Equal("layoutBuy", Layout(3));

            // Once the purchase is marked paid, buying logs the first-purchase event, sets the
            // preset's pref to 1, moves the card to download and removes ads. Leaving the store
            // then requests no interstitial.
            UnityPurchasing.Store.MarkPaid("preset_gold_funk");
            Player.Click(CARDS + "3/layoutBuy/ButtonMain");
            Assert.True(Player.Printed("flurry event: first purchase info"));
            Assert.Equal(1, PlayerPrefs.GetInt("preset_gold_funk"));
            Player.Seconds(2);
            Assert.Equal("layoutDownload", Layout(3));
            Assert.Equal(1, PlayerPrefs.GetInt(ViewController.IS_ADS_REMOVED));
            Player.ClearPrinted();
            Player.Click("Canvas/PresetManager/ExitButton");
            Player.Frames(2);
            Assert.False(Player.Printed("ads: interstitial requested"));
        }

        [Fact]
        public void DuplicateTransactionCountsAsRestoredAndRestoreIsForAppleOnly()
        {
            OpenStore();

            // An already-owned product is treated as restored and also sets the preset's pref to
            // 1.
            UnityPurchasing.Store.MarkOwned("preset_gold_funk");
            Player.Click(CARDS + "3/layoutBuy/ButtonMain");
            Assert.True(Player.Printed("flurry event: preset manager. purchase restored"));
            Assert.Equal(1, PlayerPrefs.GetInt("preset_gold_funk"));

            // On this platform, restoring purchases fails with a "not supported" message.
            Player.Click("Canvas/PresetManager/RestoreButton");
            Assert.True(Player.Printed("RestorePurchases FAIL. Not supported on this platform. Current = LinuxPlayer"));
        }

        [Fact]
        public void RewardedAdsUnlockAPresetOneRewardAtATime()
        {
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_IS_GDPR);
            OpenStore();

            // Before consent is given, a rewarded click only shows a toast and leaves the counter
            // at "x2".
            Player.Click(CARDS + "4/layoutRewarded/ButtonMain");
            Player.Seconds(0.5f);
            Assert.True(Player.Find("Canvas/Toast").activeSelf);
            Assert.Equal("x2", Player.Get<TMPro.TextMeshProUGUI>(CARDS + "4/layoutRewarded/textRewardedCounter").text);

            Player.Click("Canvas/GdprPanel/Agree");
            // Each loaded rewarded ad lowers the counter by one, from "x2" to "x1". After the last
            // one the card switches to download.
            for (int left = 1; left >= 0; left--)
            {
                Ad.All.OfType<RewardedAd>().Last().MarkLoaded();
                Player.Click(CARDS + "4/layoutRewarded/ButtonMain");
                Player.Seconds(0.5f);
                if (left > 0) Assert.Equal("x" + left, Player.Get<TMPro.TextMeshProUGUI>(CARDS + "4/layoutRewarded/textRewardedCounter").text);
            }
            Assert.Equal("layoutDownload", Layout(4));
        }

        [Fact]
        public void DemoPlaysThePreviewAloneUntilTheStoreIsHidden()
        {
            OpenStore();
            Player.Seconds(0.5f);
            AudioSource first = Player.Get<AudioSource>(CARDS + "1");
            AudioSource demo = Player.Get<AudioSource>(CARDS + "3");
            // Card 1's audio is started first, so the test can check that starting the demo stops
            // it.
            first.Play();

            Player.Tap(CARDS + "3/layoutBuy/DemoPlayPause");
            Player.Frames(2);
            Assert.True(demo.isPlaying);
            Assert.Equal("gold_funk_preview", demo.clip.name);
            Assert.False(first.isPlaying);
            Assert.Equal("pause", Player.Get<Image>(CARDS + "3/layoutBuy/DemoPlayPause/Icon").sprite.name);

            // Leaving the store stops the demo.
            Player.Click("Canvas/PresetManager/ExitButton");
            Player.Frames(2);
            Assert.False(demo.isPlaying);
        }
    }
}

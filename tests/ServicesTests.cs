using System;
using System.IO;
using System.Linq;
using GDPR;
using GoogleMobileAds.Api;
using launchpadunity.Assets.Scripts.View;
using Unity.Notifications.Android;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        public ServicesTests() => Player.Fresh();

        private static void ServeCountry(string code) =>
            Player.Serve("ip-api.com/json", System.Text.Encoding.UTF8.GetBytes("{\"status\":\"success\",\"countryCode\":\"" + code + "\"}"));

        /// <summary>
        /// Quits the running host before Player.Restart, keeping the data folder and prefs, then
        /// returns to the pad screen.
        /// </summary>
        private static void Restart()
        {
            Host.Quit();
            Player.Restart();
            Player.StartToPadScreen();
        }

        [Fact]
        public void GdprCountryGetsTheConsentPanelAndTheChoiceIsKept()
        {
            // For "DE" the panel shows, RES_IS_GDPR is stored, and no banner is requested until
            // the user chooses.
            ServeCountry("DE");
            Player.StartToPadScreen();
            Player.Until(() => Player.Find("Canvas/GdprPanel").activeSelf);
            Assert.Equal(GDPRHelper.RES_IS_GDPR, PlayerPrefs.GetInt(GDPRHelper.GDPR_RESULT_ID, -1));
            Assert.False(Player.Printed("ads: banner requested"));
            // Declining requests all three ad kinds with npa=1. Agreeing later through the privacy
            // button requests them with npa=0 and stores PERSONALIZED.
            Player.Click("Canvas/GdprPanel/Decline");
            Assert.False(Player.Find("Canvas/GdprPanel").activeSelf);
            Assert.True(Player.Printed("ads: banner requested (npa=1)") && Player.Printed("ads: interstitial requested (npa=1)") && Player.Printed("ads: rewarded requested (npa=1)"));
            Player.Click("Canvas/PrivacyButton");
            Assert.True(Player.Find("Canvas/GdprPanel").activeSelf);
            Player.Click("Canvas/GdprPanel/Agree");
            Assert.True(Player.Printed("ads: banner requested (npa=0)"));
            Assert.Equal(NPAHelper.PERSONALIZED, PlayerPrefs.GetInt(NPAHelper.NPA_ID));

            // With the answer removed, the restart relies on the stored choice: the panel stays
            // hidden and ads still come with npa=0.
            File.Delete(Path.Combine(Player.WebRoot, "ip-api.com", "json"));
            Restart();
            Player.Frames(5);
            Assert.False(Player.Find("Canvas/GdprPanel").activeSelf);
            Assert.True(Player.Printed("ads: banner requested (npa=0)"));
        }

        [Fact]
        public void OtherCountryRequestsAdsAtOnceAndPrivacyOpensThePage()
        {
            // For "US" ads are requested at once with npa=0, and the privacy button opens a page
            // instead of the panel.
            ServeCountry("US");
            Player.StartToPadScreen();
            Player.Until(() => Player.Printed("ads: banner requested (npa=0)"));

            Assert.Equal(GDPRHelper.RES_NOT_GDPR, PlayerPrefs.GetInt(GDPRHelper.GDPR_RESULT_ID, -1));
            Assert.False(Player.Find("Canvas/GdprPanel").activeSelf);
            Player.Click("Canvas/PrivacyButton");
            Assert.True(Player.Printed("open url: https://privacy.example/djlaunchpad.html"));
        }

        [Fact]
        public void NoAnswerCountsAsGdprAndStoresNothing()
        {
            // Nothing is served, so the lookup fails. The panel shows, but no result is stored.
            Player.StartToPadScreen();
            Player.Until(() => Player.Printed("GDPR isn't defined"));
            Player.Frames(1);

            Assert.True(Player.Find("Canvas/GdprPanel").activeSelf);
            Assert.False(PlayerPrefs.HasKey(GDPRHelper.GDPR_RESULT_ID));

            // A "fail" status is handled the same way: the panel shows and nothing is stored.
            Player.Serve("ip-api.com/json", System.Text.Encoding.UTF8.GetBytes("{\"status\":\"fail\",\"message\":\"reserved range\"}"));
            Restart();
            Player.Until(() => Player.Printed("GDPR is defined"));
            Player.Frames(1);
            Assert.True(Player.Find("Canvas/GdprPanel").activeSelf);
            Assert.False(PlayerPrefs.HasKey(GDPRHelper.GDPR_RESULT_ID));
        }

        [Fact]
        public void InterstitialShowsOncePer65SecondsAndNothingOnceAdsAreRemoved()
        {
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_NOT_GDPR);
            Player.StartToPadScreen();
            // The newest interstitial is marked loaded so that the next chance to show it
            // succeeds. Player.Restart put the last-shown time far in the past, so this first
            // chance shows.
            InterstitialAd shown = Ad.All.OfType<InterstitialAd>().Last();
            shown.MarkLoaded();

            Player.ClearPrinted();
            Player.Click("Canvas/RecordsButton");
            Assert.True(Player.Printed("ads: interstitial shown"));
            // The shown ad is not destroyed, and a new one is requested only after about 0.6 s of
            // frames.
            Assert.False(shown.Destroyed);
            Assert.False(Player.Printed("ads: interstitial requested"));
            Player.Seconds(0.6f);
            Assert.True(Player.Printed("ads: interstitial requested (npa=0)"));
            Assert.NotNull(Host.Find("Canvas/RecordsList(Clone)"));
            Ad.All.OfType<InterstitialAd>().Last().MarkLoaded();
            Player.ClearPrinted();
            // A second chance right after the first shows nothing, but it still requests a new ad.
            Player.Click("Canvas/RecordsList(Clone)/X");
            Assert.False(Player.Printed("ads: interstitial shown"));
            Assert.True(Player.Printed("ads: interstitial requested (npa=0)"));

            // After RemoveAds, neither opening the records list nor asking for a banner prints any
            // "ads: " line.
            Player.Get<ViewController>("ViewController").RemoveAds();
            Player.ClearPrinted();
            Player.Click("Canvas/RecordsButton");
            Player.Get<ViewController>("ViewController").RequestBanner(false);
            Assert.False(Player.Printed("ads: "));
        }

        [Fact]
        public void RateUsReplacesTheMuteFromTheThirdSession()
        {
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_NOT_GDPR);
            // With the session preference at 2, tapping mute opens the rate-us dialog. Later
            // stores 6 in "rate_us_show_on_session", and further taps only toggle mute.
            PlayerPrefs.SetInt(FlurryServiceScript.PP_SESSION_ID, 2);
            Player.StartToPadScreen();

            Player.Tap("Canvas/MuteButton");
            Assert.True(Player.Find("Canvas/RateUsDialog").activeSelf);
            Player.Click("Canvas/RateUsDialog/Later");
            Assert.Equal(6, PlayerPrefs.GetInt("rate_us_show_on_session"));
            Player.Tap("Canvas/MuteButton");
            Player.Tap("Canvas/MuteButton");
            Assert.False(Player.Find("Canvas/RateUsDialog").activeSelf);

            Host.Quit();
            Player.Restart();
            // With the session preference at 5 before start, the dialog comes back. Rate opens the
            // store page, and after that mute taps no longer open it.
            PlayerPrefs.SetInt(FlurryServiceScript.PP_SESSION_ID, 5);
            Player.StartToPadScreen();
            Player.Tap("Canvas/MuteButton");
            Assert.True(Player.Find("Canvas/RateUsDialog").activeSelf);
            Player.Click("Canvas/RateUsDialog/Rate");
            Assert.True(Player.Printed("open url: https://play.google.com/store/apps/details?id=YOUR_APP_ID"));
            Player.Tap("Canvas/MuteButton");
            Player.Tap("Canvas/MuteButton");
            Assert.False(Player.Find("Canvas/RateUsDialog").activeSelf);
        }

        [Fact]
        public void SessionsAndPlayTimeAddUpAcrossStarts()
        {
            Player.StartToPadScreen();
            Player.Seconds(2);
            Assert.True(Player.Printed("flurry event: screen. loading") && Player.Printed("flurry event: screen. launchpad"));
            Host.Quit();
            // The lifetime play time is read after the first quit and must cover at least the 2
            // seconds of frames run.
            float first = PlayerPrefs.GetFloat(FlurryServiceScript.PP_USERLIFETIME_ID);
            Assert.True(first >= 2);
            Player.Restart();
            Player.StartToPadScreen();
            Player.Seconds(1);
            Host.Quit();

            // Two starts on a fresh folder give a session count of 2, and play time adds up across
            // both.
            Assert.Equal(2, PlayerPrefs.GetInt(FlurryServiceScript.PP_SESSION_ID));
            Assert.True(PlayerPrefs.GetFloat(FlurryServiceScript.PP_USERLIFETIME_ID) >= first + 1);
        }

        [Fact]
        public void ThreeRemindersReplaceTheOnesBefore()
        {
            Player.StartToPadScreen();
            // Start-up schedules 3 reminders.
            Assert.Equal(3, AndroidNotificationCenter.Scheduled().Count);

            Host.Focus(true);
            Restart();

            // The first 16 characters of each scheduled value are parsed as a date. After the
            // restart there are still 3, at 1, 3 and 7 days from now, and the printed line shows
            // that an earlier one was cancelled.
            var scheduled = AndroidNotificationCenter.Scheduled().Values.Select(v => DateTime.Parse(v.Substring(0, 16))).OrderBy(t => t).ToList();
            Assert.Equal(3, scheduled.Count);
            Assert.Equal(new[] { 1, 3, 7 }, scheduled.Select(t => (int)Math.Round((t - DateTime.Now).TotalDays)));
            Assert.True(Player.Printed("notification 4 cancelled"));
        }
    }
}

using UnityEngine;
using System;
using Unity.Notifications.Android;

namespace launchpadunity.utils {
    /// <summary>
    /// Keeps three local Android reminders scheduled one, three and seven days ahead. Awake
    /// registers the channel the reminders are sent on. Each time the component is enabled or focus
    /// changes, each reminder's stored id is cancelled when its status is scheduled, delivered or
    /// unknown. A fresh reminder is then scheduled, so the reminders keep moving forward while the
    /// app is in use.
    /// </summary>
    public class NotificationHelper : MonoBehaviour
    {
        private const string PP_KEY_1DAY = "PP_KEY_1DAY";
        private const string PP_KEY_3DAY = "PP_KEY_3DAY";
        private const string PP_KEY_7DAY = "PP_KEY_7DAY";


        bool log = true;

        private void Log(string msg) {
            if(log) Debug.Log("[" + this.GetType().Name + "] " + msg);
        }

        // 'key' is pp key
        void DoNotification(DateTime time, string ppKey) {
            // When no id has been stored yet, id 0 is checked instead.
            int notificationId = PlayerPrefs.GetInt(ppKey, 0);
            if (AndroidNotificationCenter.CheckScheduledNotificationStatus(notificationId) == NotificationStatus.Scheduled) {
                AndroidNotificationCenter.CancelNotification(notificationId);
            }
            else if(AndroidNotificationCenter.CheckScheduledNotificationStatus(notificationId) == NotificationStatus.Delivered) {
                AndroidNotificationCenter.CancelNotification(notificationId);
            }
            else if(AndroidNotificationCenter.CheckScheduledNotificationStatus(notificationId) == NotificationStatus.Unknown) {
                AndroidNotificationCenter.CancelNotification(notificationId);
            }

            int id = SendNotification(time);
            // The new id replaces the old one under the same key, so the next call can cancel it.
            PlayerPrefs.SetInt(ppKey, id);
            PlayerPrefs.Save();
        }

        private int SendNotification(DateTime time) {
            AndroidNotification notification = new AndroidNotification();
            notification.Title = "We love you!";
            notification.Text = "Come and play some music";
            notification.FireTime = time;
            notification.SmallIcon = "notifa";

            // The channel id must match the one registered in Awake, which runs before OnEnable.
            return AndroidNotificationCenter.SendNotification(notification, "channel_id");
        }

        void DoNotifications() {
            // A NullReferenceException from any step is swallowed, leaving the rest of this
            // round's reminders unscheduled.
            try {
                Log("DoNotifications()");

                DoNotification(DateTime.Now.AddDays(1), PP_KEY_1DAY);
                DoNotification(DateTime.Now.AddDays(3), PP_KEY_3DAY);
                DoNotification(DateTime.Now.AddDays(7), PP_KEY_7DAY);
            }
            catch (NullReferenceException) {}
        }

        /// <summary>
        /// Runs both when focus is gained and when it is lost, since hasFocus is not checked.
        /// </summary>
        void OnApplicationFocus(bool hasFocus) {
            DoNotifications();
        }

        void OnEnable() {
            DoNotifications();
        }

        void Awake()
        {
            Log("Notification Helper Start");
            AndroidNotificationChannel channel = new AndroidNotificationChannel() {
                Id = "channel_id",
                Name = "Default",
                Importance = Importance.High,
                Description = "Base notifications",
            };
            AndroidNotificationCenter.RegisterNotificationChannel(channel);
        }
    }
}

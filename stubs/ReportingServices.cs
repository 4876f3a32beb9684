// Stand-ins for the app's outside services that only report what they are asked: Flurry analytics (FlurrySDK),
// NativeShare, and Android notifications (Unity.Notifications.Android), which keeps scheduled notifications by id in
// the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FlurrySDK
{
    public class Flurry
    {
        public enum LogLevel
        {
            VERBOSE = 2,
        }

        public static void LogEvent(string eventName) => Host.Print("flurry event: " + eventName);

        public static void LogEvent(string eventName, Dictionary<string, string> parameters) =>
            Host.Print("flurry event: " + eventName + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");

        public class Builder
        {
            private readonly List<string> options = new List<string>();

            public Builder WithCrashReporting(bool enabled) => With("crash reporting " + enabled);
            public Builder WithLogEnabled(bool enabled) => With("log " + enabled);
            public Builder WithLogLevel(LogLevel level) => With("log level " + level);
            public void Build(string apiKey) => Host.Print("flurry session started (" + string.Join(", ", options) + ")");

            private Builder With(string option)
            {
                options.Add(option);
                return this;
            }
        }
    }
}

public class NativeShare
{
    private readonly List<string> files = new List<string>();
    private string subject = string.Empty;
    private string text = string.Empty;

    public NativeShare AddFile(string filePath)
    {
        files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string value)
    {
        subject = value;
        return this;
    }

    public NativeShare SetText(string value)
    {
        text = value;
        return this;
    }

    public void Share() => Host.Print("share: files [" + string.Join(", ", files) + "] subject \"" + subject + "\" text \"" + text.Replace("\n", "\\n") + "\"");
}

namespace Unity.Notifications.Android
{
    public enum NotificationStatus
    {
        Unavailable = -1,
        Unknown = 0,
        Scheduled = 1,
        Delivered = 2,
    }

    public enum Importance
    {
        High = 4,
    }

    public class AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public string SmallIcon { get; set; }
    }

    public class AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Importance Importance { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Keeps the scheduled notifications by id in a file in the data folder, as the device keeps them across starts.</summary>
    public static class AndroidNotificationCenter
    {
        private static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "notifications.txt");

        public static Dictionary<int, string> Scheduled()
        {
            var scheduled = new Dictionary<int, string>();
            if (!System.IO.File.Exists(FilePath)) return scheduled;
            foreach (string line in System.IO.File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t', 2);
                scheduled[int.Parse(parts[0])] = parts[1];
            }
            return scheduled;
        }

        private static void Save(Dictionary<int, string> scheduled)
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(FilePath, scheduled.Select(n => n.Key + "\t" + n.Value));
        }

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel) =>
            Host.Print("notification channel registered: " + channel.Id);

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            Dictionary<int, string> scheduled = Scheduled();
            int id = scheduled.Count == 0 ? 1 : scheduled.Keys.Max() + 1;
            scheduled[id] = notification.FireTime.ToString("yyyy-MM-dd HH:mm") + " on " + channelId + ": " + notification.Title + " / " + notification.Text;
            Save(scheduled);
            Host.Print("notification " + id + " scheduled for " + scheduled[id]);
            return id;
        }

        public static NotificationStatus CheckScheduledNotificationStatus(int id) =>
            Scheduled().ContainsKey(id) ? NotificationStatus.Scheduled : NotificationStatus.Unknown;

        public static void CancelNotification(int id)
        {
            Dictionary<int, string> scheduled = Scheduled();
            if (!scheduled.Remove(id)) return;
            Save(scheduled);
            Host.Print("notification " + id + " cancelled");
        }
    }
}

// Stand-ins for the app's outside services that only report what they are asked: Flurry analytics (FlurrySDK),
// NativeShare, and Android notifications (Unity.Notifications.Android), which keeps scheduled notifications by id.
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

    public static class AndroidNotificationCenter
    {
        public static readonly Dictionary<int, AndroidNotification> Scheduled = new Dictionary<int, AndroidNotification>();
        private static readonly HashSet<string> channels = new HashSet<string>();
        private static int nextId = 1;

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            channels.Add(channel.Id);
            Host.Print("notification channel registered: " + channel.Id);
        }

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            int id = nextId++;
            Scheduled[id] = notification;
            Host.Print("notification " + id + " scheduled on " + channelId + " for " + notification.FireTime.ToString("yyyy-MM-dd HH:mm") + ": " + notification.Title + " / " + notification.Text);
            return id;
        }

        public static NotificationStatus CheckScheduledNotificationStatus(int id) =>
            Scheduled.ContainsKey(id) ? NotificationStatus.Scheduled : NotificationStatus.Unknown;

        public static void CancelNotification(int id)
        {
            if (Scheduled.Remove(id)) Host.Print("notification " + id + " cancelled");
        }
    }
}

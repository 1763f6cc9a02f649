// Stands in for the Android host the game ran on: the Activity that opens other apps through
// Intents (mail, store, web), Android.Net.Uri and DisplayMetrics. No other app can open here, so
// StartActivity prints the intent and keeps it for a test to read.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    public class Activity : Java.Lang.Object
    {
        /// <summary>
        /// The intent most recently passed to StartActivity, or null.
        /// </summary>
        public Android.Content.Intent LastStartedIntent { get; private set; }

        public void StartActivity(Android.Content.Intent intent)
        {
            LastStartedIntent = intent;
            Console.WriteLine("StartActivity (no app to open it here): " + intent);
        }
    }
}

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public string Type { get; private set; }

        /// <summary>
        /// Extras by name: a string, or a string[] for ExtraEmail.
        /// </summary>
        public IReadOnlyDictionary<string, object> Extras
        {
            get { return extras; }
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public override string ToString()
        {
            var parts = extras.Select(e => e.Key + "=" + (e.Value is string[] list ? string.Join(",", list) : e.Value));
            return "Intent { act=" + Action + " dat=" + Data + " typ=" + Type + " extras={" + string.Join("; ", parts) + "} }";
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Only constructed by the game; no display is measured here.
    /// </summary>
    public class DisplayMetrics
    {
    }
}

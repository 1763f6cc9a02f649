/*
 * Links the game to a Java purchase helper class through JNI and opens other activities with
 * intents. initIAPMgr must run first. It stores the activity, passes a new GIAPMgrJava callback
 * object to Java and starts the helper. While inited is false, each other method returns early,
 * and handleActivityResult returns true. buyLevel stores the menu level and index so GIAPMgrJava's
 * callbacks can act on them, then asks Java to buy a product whose id ends with the one-based
 * level number.
 */
using System;
using Android.App;
using Android.Runtime;

using Bubbles;

namespace DalraNix
{
    class GoogleIAPMgr
    {
        public static Activity activity = null;
        public static GIAPMgrJava mgr;
        public static MainGame game = null;
        public static MenuLevel level = null;
        public static int currentLevelIndex = -1;
        public static bool inited = false;
        /// <summary>
        /// Looked up once when the type is initialized, and every static call below goes through
        /// this class reference.
        /// </summary>
        static IntPtr _helperClass = JNIEnv.FindClass("MonoGame/GoogleIAPMgr");
        static string[] games = new String[5] { "amzn://apps/android?p=com.example.game1", 
                                "amzn://apps/android?p=com.example.game2", "amzn://apps/android?p=com.example.game3",
                                "amzn://apps/android?p=com.example.game4", "amzn://apps/android?p=com.example.game5"};
        
        public static void initIAPMgr(Activity context)
        {
            // This is set before any JNI call, so inited stays true even if a call below throws.
            inited = true;
            GoogleIAPMgr.activity = context;
            GoogleIAPMgr.mgr = new GIAPMgrJava();
            // The signature takes a GIAPMgrJava and returns void; the object passed is the one
            // whose exported methods Java calls back.
            IntPtr _setMgr = JNIEnv.GetStaticMethodID(_helperClass, "setMgr", "(Ldalranix/GIAPMgrJava;)V");
            JNIEnv.CallStaticVoidMethod(_helperClass, _setMgr, new JValue(mgr));

            IntPtr _initIT = JNIEnv.GetStaticMethodID(_helperClass, "initGoogleIAP", "(Landroid/app/Activity;)V");
            JNIEnv.CallStaticVoidMethod(_helperClass,_initIT, new JValue(context));
        }

        public static void buyLevel(MenuLevel level, int levelIndex)
        {
            if (!inited)
            {
                return;
            }

            // Stored for the callbacks, which complete this level. A later buyLevel replaces it,
            // so only the most recent target is kept.
            GoogleIAPMgr.level = level;
            GoogleIAPMgr.currentLevelIndex = levelIndex;

            // levelIndex is zero-based, so index 2 requests the product id ending in level3.
            Java.Lang.String productId = new Java.Lang.String(String.Format("com.examplestudio.fenlatro.level{0}", (levelIndex + 1)));
            IntPtr _buyLevel = JNIEnv.GetStaticMethodID(_helperClass, "buyLevel", "(Ljava/lang/String;)V");
            JNIEnv.CallStaticVoidMethod(_helperClass, _buyLevel, new JValue(productId));
        }

        public static bool handleActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            if (!inited)
            {
                // No Java helper has been started, so true is returned without calling Java.
                return true;
            }

            // The method id is looked up on every call, and the helper's boolean is returned
            // unchanged.
            IntPtr _handleActivityResult = JNIEnv.GetStaticMethodID(_helperClass, "handleActivityResult", "(IILandroid/content/Intent;)Z");
            return JNIEnv.CallStaticBooleanMethod(_helperClass, _handleActivityResult,
                 new JValue(requestCode), new JValue(resultCode), new JValue(data));
        }

        public static void sendEmail(int levelIndex, int score)
        {
            if (!inited)
            {
                return;
            }

            // Builds a send intent to a fixed recipient. The body shows the level one-based and
            // the score, and the message/rfc822 type marks it as an e-mail.
            Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
            intent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "games@studio.example" });
            intent.PutExtra(Android.Content.Intent.ExtraSubject, "Hi, here's my score in Jelly Sponge of Goo : Flick Jump Fly!");
            intent.PutExtra(Android.Content.Intent.ExtraText, "Hi, here's my score in Jelly Sponge of Goo : Flick Jump Fly!" + ": Level " + (levelIndex + 1) + " Score: " + score);
            intent.SetType("message/rfc822");
            activity.StartActivity(intent);
        }

        public static void rateUs()
        {
            if (!inited)
            {
                return;
            }

            string market_link = "market://details?id=com.examplestudio.fenlatro.googleplay" ;
            // Opens this app's market details page through a view intent on the stored activity.
            Android.Content.Intent rateIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(market_link));
            activity.StartActivity(rateIntent);
        }

        public static void facebookUs()
        {
            if (!inited)
            {
                return;
            }

            // Opens a fixed web page through a view intent, letting the system pick the viewer.
            string facebook_link = "http://social.example/facebook";
            Android.Content.Intent facebookIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(facebook_link));
            activity.StartActivity(facebookIntent);
        }

        public static void playGame(int index)
        {
            if (!inited)
            {
                return;
            }

			// Opens a market search for one publisher, and the same URI is built whatever index is
			// passed.
			string market_link = "market://search?q=pub:Example Publisher";
            Android.Content.Intent rateIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(market_link));
			activity.StartActivity(rateIntent);
        }
    }
}

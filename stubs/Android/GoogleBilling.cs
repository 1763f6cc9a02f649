// Stands in for the Java helper class MonoGame/GoogleIAPMgr (Google Play in-app billing) that
// src/DalraNix/GoogleIAPMgr.cs reaches through JNIEnv. There is no billing service here: buyLevel
// answers unpaid (the manager's onFailed) and nothing unlocks, unless a test sets AnswerPaid.

using System;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace MonoGame
{
    public static class GoogleIAPMgr
    {
        /// <summary>
        /// The static methods JNIEnv can find on this class.
        /// </summary>
        internal static readonly string[] Methods = { "setMgr", "initGoogleIAP", "buyLevel", "handleActivityResult" };

        /// <summary>
        /// For tests only; nothing in the game sets it. When true, buyLevel answers
        /// onSucceed(productId), as a completed purchase would.
        /// </summary>
        public static bool AnswerPaid { get; set; }

        /// <summary>
        /// The manager passed to setMgr (the game's GIAPMgrJava), or null.
        /// </summary>
        private static Java.Lang.Object Manager { get; set; }

        /// <summary>
        /// Calls the manager's method exported under exportName, as the Java side would, e.g.
        /// CallManager("onSucceed", productId).
        /// </summary>
        private static void CallManager(string exportName, params object[] args)
        {
            if (Manager == null)
            {
                throw new InvalidOperationException("setMgr has not been called");
            }
            foreach (MethodInfo method in Manager.GetType().GetMethods())
            {
                ExportAttribute export = method.GetCustomAttribute<ExportAttribute>();
                if (export != null && export.Name == exportName)
                {
                    method.Invoke(Manager, BindingFlags.DoNotWrapExceptions, null, args, null);
                    return;
                }
            }
            throw new MissingMethodException(Manager.GetType().FullName, exportName);
        }

        internal static object Invoke(string method, JValue[] args)
        {
            switch (method)
            {
                case "setMgr":
                    Manager = args[0].Object;
                    return null;
                case "initGoogleIAP":
                    Console.WriteLine("Billing: no Google Play here; purchases answer unpaid");
                    return null;
                case "buyLevel":
                    Console.WriteLine("Billing: buyLevel " + args[0].Object + (AnswerPaid ? " answered paid (test)" : " answered unpaid"));
                    if (AnswerPaid)
                    {
                        CallManager("onSucceed", args[0].Object);
                    }
                    else
                    {
                        CallManager("onFailed");
                    }
                    return null;
                default:
                    // handleActivityResult: no billing activity ever returns here, so not handled.
                    return false;
            }
        }
    }
}

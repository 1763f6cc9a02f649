/*
 * Receives callbacks from Java purchase code through methods exported under fixed JNI names and
 * forwards them to GoogleIAPMgr's static fields. A successful purchase, or a report of an earlier
 * one, marks the stored menu level completed. An unlock request reinitializes the stored game and
 * unlocks one level. onSucceed and alreadyBought dereference GoogleIAPMgr.level, so buyLevel must
 * have stored it first.
 */
using System;

using Android.Runtime;
using Java.Interop;

namespace DalraNix
{
    public class GIAPMgrJava : Java.Lang.Object
    {
        IntPtr class_ref;

        public GIAPMgrJava() { }
        
        public GIAPMgrJava(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            // Keeps the object's Java class in a global reference, because the local reference is
            // valid only during the current JNI call and is freed just after.
            IntPtr lref = JNIEnv.GetObjectClass(Handle);
            class_ref = JNIEnv.NewGlobalRef(lref);
            JNIEnv.DeleteLocalRef(lref);
        }

        [Export("onSucceed")]
        public void onSucceed(Java.Lang.String message)
        {
            Console.WriteLine("onSucceed c#");

            // The test product id and any id with the level prefix lead to the same call; other
            // ids change nothing.
            if (message.ContentEquals("android.test.purchased"))
            {
                GoogleIAPMgr.level.setLevelCompleted();
            }
            else if (message.StartsWith("com.examplestudio.fenlatro.level"))
            {
                GoogleIAPMgr.level.setLevelCompleted();
            }
        }

        [Export("onFailed")]
        public void onFailed()
        {
        }

        [Export("setLevelUnlocked")]
        public void setLevelUnlocked(int levelIndex)
        {
            if (GoogleIAPMgr.game != null)
            {
                GoogleIAPMgr.game.init();
                // Java sends a one-based level number, so 3 unlocks zero-based index 2.
                GoogleIAPMgr.game.UnlockLevel(levelIndex - 1);
            }
        }

        [Export("alreadyBought")]
        public void alreadyBought()
        {
            GoogleIAPMgr.level.setLevelCompleted();
        }
    }
}

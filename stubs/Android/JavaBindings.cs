// Stands in for the Xamarin Java bindings the purchase bridge (src/DalraNix) uses: Java.Lang.Object
// and String, the [Export] attribute, and Android.Runtime's JNIEnv and JValue. There is no Java VM
// here; JNIEnv knows one class, "MonoGame/GoogleIAPMgr", and hands its static calls to the
// MonoGame.GoogleIAPMgr stand-in.

using System;
using System.Threading;

namespace Java.Lang
{
    public class Object
    {
        static long lastHandle;

        public Object()
        {
            Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public sealed class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public bool ContentEquals(string text)
        {
            return string.Equals(value, text, StringComparison.Ordinal);
        }

        public bool StartsWith(string prefix)
        {
            return value.StartsWith(prefix, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return value;
        }
    }
}

namespace Java.Interop
{
    /// <summary>
    /// Names a method the Java side calls back; the billing stand-in finds callbacks by this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef,
        TransferGlobalRef,
    }

    /// <summary>
    /// One argument of a static Java call: an int or a Java object.
    /// </summary>
    public struct JValue
    {
        internal readonly int Int;
        internal readonly Java.Lang.Object Object;

        public JValue(int value)
        {
            Int = value;
            Object = null;
        }

        public JValue(Java.Lang.Object value)
        {
            Int = 0;
            Object = value;
        }
    }

    public static class JNIEnv
    {
        const string HelperClass = "MonoGame/GoogleIAPMgr";
        static readonly IntPtr helperClassHandle = new IntPtr(1);

        public static IntPtr FindClass(string name)
        {
            if (name != HelperClass)
            {
                throw new InvalidOperationException("No Java class " + name + " on this host");
            }
            return helperClassHandle;
        }

        /// <summary>
        /// A method ID is the position of the name in the helper's method list, plus one.
        /// </summary>
        public static IntPtr GetStaticMethodID(IntPtr jclass, string name, string signature)
        {
            CheckClass(jclass);
            int index = Array.IndexOf(MonoGame.GoogleIAPMgr.Methods, name);
            if (index < 0)
            {
                throw new InvalidOperationException("No static method " + name + signature + " in " + HelperClass);
            }
            return new IntPtr(index + 1);
        }

        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, params JValue[] args)
        {
            Call(jclass, jmethod, args);
        }

        public static bool CallStaticBooleanMethod(IntPtr jclass, IntPtr jmethod, params JValue[] args)
        {
            return (bool)Call(jclass, jmethod, args);
        }

        public static IntPtr GetObjectClass(IntPtr jobject)
        {
            return IntPtr.Zero;
        }

        public static IntPtr NewGlobalRef(IntPtr jobject)
        {
            return jobject;
        }

        public static void DeleteLocalRef(IntPtr jobject)
        {
        }

        static object Call(IntPtr jclass, IntPtr jmethod, JValue[] args)
        {
            CheckClass(jclass);
            return MonoGame.GoogleIAPMgr.Invoke(MonoGame.GoogleIAPMgr.Methods[(int)jmethod - 1], args);
        }

        static void CheckClass(IntPtr jclass)
        {
            if (jclass != helperClassHandle)
            {
                throw new InvalidOperationException("Not a Java class handle: " + jclass);
            }
        }
    }
}

// Stand-in for Unity's Android bridge (AndroidJavaClass/AndroidJavaObject): the current activity's
// package manager finds a launch intent only for the packages listed in InstalledPackages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public static readonly HashSet<string> InstalledPackages = new HashSet<string>();

        internal AndroidJavaObject() { }

        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName == "currentActivity");

        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName == "getPackageManager"
            || methodName == "getLaunchIntentForPackage" && InstalledPackages.Contains((string)args[0]));

        static T Answer<T>(bool found) => found && new AndroidJavaObject() is T t ? t : default;

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}

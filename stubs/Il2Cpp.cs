// Stand-in for the interop layer between the plug-in and the game's IL2CPP code (Il2CppInterop, Il2CppSystem):
// every game object has a native pointer of its own, and delegates convert as plain .NET ones.
using System;

namespace Il2CppInterop.Runtime
{
    public static class DelegateSupport
    {
        public static T ConvertDelegate<T>(Delegate action) where T : Delegate =>
            (T) Delegate.CreateDelegate(typeof(T), action.Target, action.Method);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _allocated = 0x1000;
        public nint Pointer { get; internal set; } = NewPointer();
        public bool WasCollected { get; internal set; }
        internal static nint NewPointer() => (nint) (++_allocated);
        public T Cast<T>() => (T) (object) this;
    }
}

namespace Il2CppSystem
{
    public delegate void Action();
    public delegate void Action<T>(T value);
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}

// Stand-in for Il2CppInterop and Il2CppSystem, which can't be had here: the game's objects are plain
// managed objects, each with a native pointer of its own, and the Il2Cpp collections are .NET's.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next;

        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Increment(ref _next));

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;

        public Type GetIl2CppType() => GetType();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}

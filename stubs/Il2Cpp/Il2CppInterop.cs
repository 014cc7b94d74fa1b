// Stand-in for Il2CppInterop, which wraps the game's IL2CPP objects for .NET code. Here every
// object is a plain .NET object that gets its own Pointer, so code that compares or remembers
// native pointers behaves as it would in the game.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public abstract class Il2CppObjectBase
    {
        private static long _lastPointer;

        protected Il2CppObjectBase() => Pointer = new IntPtr(Interlocked.Increment(ref _lastPointer));

        protected Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        /// <summary>The native object this wraps: one of its own for every object.</summary>
        public IntPtr Pointer { get; }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A native array of values.</summary>
    public sealed class Il2CppStructArray<T>(T[] values) : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public int Length => values.Length;

        public T this[int index] { get => values[index]; set => values[index] = value; }

        public static implicit operator Il2CppStructArray<T>(T[] values) => new(values);
    }
}

// The mod imports these namespaces but names nothing in them, so each holds one empty class for
// the import to find.
namespace Il2CppInterop.Runtime
{
    public static class IL2CPP;
}

namespace Il2CppInterop.Runtime.Runtime
{
    public static class Il2CppObjectPool;
}

// Stand-in for Il2CppInterop, which wraps the game's il2cpp objects: here they are plain objects,
// so a cast is a plain cast.
namespace Il2CppInterop.Runtime
{
    public static class Il2CppCasts
    {
        // the object as T, or null when it is of another type.
        public static T TryCast<T>(this object obj) where T : class => obj as T;
    }
}

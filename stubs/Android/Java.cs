// Stand-in of the Java bindings of Mono.Android (Java.Lang, Java.Util) and of Android.Runtime.
using System;

namespace Java.Lang
{
    /// <summary>Base of the bound Java objects; Dispose only lets go of the object.</summary>
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value) { this.value = value; }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => value.ToString();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Names the app's generated Resource class; Resources finds the ids through it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Util
{
    // The app imports this namespace and calls nothing of it.
    internal static class Namespace { }
}

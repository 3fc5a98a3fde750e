// Stands in for Java.Lang.Class (Mono.Android): an object's class, for reflection over its methods.
using Java.Lang.Reflect;

namespace Java.Lang;

public sealed class Class : Object
{
    readonly Type type;

    internal Class(Type type) => this.type = type;

    public string Name => type.FullName;

    /// <summary>The class's public methods.</summary>
    public Method[] GetMethods() =>
        type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Select(m => new Method(m)).ToArray();

    /// <summary>The public method named <paramref name="name"/> taking no parameters (Java's NoSuchMethodException when there is none).</summary>
    public Method GetMethod(string name) =>
        new(type.GetMethod(name, Type.EmptyTypes) ?? throw new MissingMethodException(type.FullName, name));
}

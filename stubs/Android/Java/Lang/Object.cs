// Stands in for Java.Lang.Object (Mono.Android): the managed peer of a Java object. Platform objects
// (contexts, system services, devices) derive from it; plain values passed where a Java object is
// expected (int, bool, string, byte[]) are boxed into one, as Java boxes them into Integer, Boolean...
namespace Java.Lang;

public class Object : IDisposable
{
    /// <summary>The Java class of this object (for reflection through Class and Method).</summary>
    public Class Class => new(GetType());

    /// <summary>The plain value a boxed Java object carries, else the object itself.</summary>
    internal virtual object Value => this;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public static implicit operator Object(int value) => new Boxed(value);
    public static implicit operator Object(bool value) => new Boxed(value);
    public static implicit operator Object(string value) => value == null ? null : new Boxed(value);
    public static implicit operator Object(byte[] value) => value == null ? null : new Boxed(value);

    sealed class Boxed(object value) : Object
    {
        internal override object Value => value;

        public override string ToString() => value.ToString();
    }
}

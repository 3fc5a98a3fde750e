// Stands in for Java.Util.UUID (Mono.Android): a 128-bit UUID in its text form.
namespace Java.Util;

public sealed class UUID : Java.Lang.Object
{
    readonly Guid value;

    UUID(Guid value) => this.value = value;

    public static UUID FromString(string name) => new(Guid.Parse(name));

    public override string ToString() => value.ToString();
}

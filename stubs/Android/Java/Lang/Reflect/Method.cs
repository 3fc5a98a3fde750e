// Stands in for Java.Lang.Reflect.Method (Mono.Android): a method found by reflection and invoked on
// an object with boxed arguments.
using System.Runtime.ExceptionServices;

namespace Java.Lang.Reflect;

public sealed class Method : Java.Lang.Object
{
    readonly System.Reflection.MethodInfo method;

    internal Method(System.Reflection.MethodInfo method) => this.method = method;

    public string Name => method.Name;

    public int ParameterCount => method.GetParameters().Length;

    /// <summary>Calls the method on <paramref name="obj"/>; an exception the method throws reaches the caller.</summary>
    public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
    {
        try
        {
            var result = method.Invoke(obj?.Value, args?.Select(a => a?.Value).ToArray() ?? Array.Empty<object>());
            return result as Java.Lang.Object;
        }
        catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
    }
}

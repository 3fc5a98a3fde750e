namespace ExpressionEvaluation;

/// <summary>
/// A function call the evaluator does not know: its name and arguments; the handler sets ReturnValue.
/// </summary>
public class AdditionalFunctionEventArgs : EventArgs
{
    public AdditionalFunctionEventArgs(string name, object[] parameters)
    {
        Name = name;
        Parameters = parameters;
    }

    public string Name { get; }

    public object[] Parameters { get; }

    public object ReturnValue { get; set; }
}

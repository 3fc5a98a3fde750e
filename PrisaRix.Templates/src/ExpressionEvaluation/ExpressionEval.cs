namespace ExpressionEvaluation;

/// <summary>
/// Evaluates a template condition after its bindings are substituted, e.g. <c>5.00 &gt; 0 &amp;&amp; 'a' == 'a'</c>
/// (numbers, 'strings', true/false, comparisons, &amp;&amp; || !, arithmetic). The parsing and evaluation are NCalc's.
/// </summary>
public class ExpressionEval : IExpression
{
    public ExpressionEval(string expression)
    {
        Expression = expression;
    }

    public string Expression { get; set; }

    public object Evaluate() => new NCalc.Expression(Expression).Evaluate();

    public bool EvaluateBool() => Convert.ToBoolean(Evaluate());
}

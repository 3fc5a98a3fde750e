namespace ExpressionEvaluation;

/// <summary>
/// Simple interface for expression evaluators.
/// </summary>
public interface IExpression
{
    /// <summary>
    /// Sets the expression to be parsed and evaluated.
    /// </summary>
    /// <value>The expression string (eg. '(x*sin(y))^(-(3/10))'</value>
    string Expression { get; set; }
		
    /// <summary>
    /// Evaluates and returns the expression.
    /// </summary>
    /// <returns>The result of the expression</returns>
    object Evaluate();
}

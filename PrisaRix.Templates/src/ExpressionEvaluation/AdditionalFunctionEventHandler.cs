/*
 * Standard sender-plus-arguments handler shape, carrying an AdditionalFunctionEventArgs instance.
 */
namespace ExpressionEvaluation;
public delegate void AdditionalFunctionEventHandler(object sender, AdditionalFunctionEventArgs e);

// Stand-in for CommunityToolkit.Maui.Converters: IsEqual, IsNotEqual, IsStringNotNullOrEmpty and VariableMultiValue converters.
using System.Globalization;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Converters;

/// <summary>True when the value equals the converter parameter.</summary>
public class IsEqualConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>True when the value differs from the converter parameter; DefaultConvertReturnValue when they cannot be compared.</summary>
public class IsNotEqualConverter : IValueConverter
{
	public bool DefaultConvertReturnValue { get; set; }

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		try
		{
			return !Equals(value, parameter);
		}
		catch (Exception)
		{
			return DefaultConvertReturnValue;
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class IsStringNotNullOrEmptyConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

public enum MultiBindingCondition
{
	All,
	Any,
}

/// <summary>Combines bool values: true when all (All) or at least one (Any) of them is true.</summary>
public class VariableMultiValueConverter : IMultiValueConverter
{
	public MultiBindingCondition ConditionType { get; set; }

	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		var bools = (values ?? []).Select(v => v is true);
		return ConditionType == MultiBindingCondition.All ? bools.All(b => b) : bools.Any(b => b);
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

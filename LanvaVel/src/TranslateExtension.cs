/*
 * XAML markup extension that returns the localized form of its Text, or null when Text is unset.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace LanvaVel;

[ContentProperty("Text")]
class TranslateExtension : IMarkupExtension
{
    public string Text { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        if (Text == null)
            return null;

        return L10n.Localize(Text);
    }
}

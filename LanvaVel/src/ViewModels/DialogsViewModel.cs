/*
 * Carries only a nested enum naming three input kinds: text, decimal number and integer.
 */
using CommunityToolkit.Maui.Core;

namespace LanvaVel.ViewModels;

public class DialogsViewModel
{
    public DialogsViewModel()
    {            
    }

    public enum InputType
    {
        Text,
        DecimalNumber,
        Integer
    }
}

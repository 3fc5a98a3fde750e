using CommunityToolkit.Maui.ApplicationModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using LanvaVel.Extensions.Popups;
using LanvaVel.Managers;

namespace LanvaVel.ViewModels;

public class DialogsViewModel
{
    public DialogsViewModel()
    {            
    }

    /// <summary>
    /// Kinds of value an input dialog may accept: free text, a decimal number or a whole number.
    /// </summary>
    public enum InputType
    {
        Text,
        DecimalNumber,
        Integer
    }
}

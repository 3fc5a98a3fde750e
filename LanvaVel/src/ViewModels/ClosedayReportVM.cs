/*
 * Holds a report title, a subtitle and a SelectedPrint choice as plain settable properties with no
 * change notification.
 */
using FenteTia.Models;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace LanvaVel.ViewModels;

internal class ClosedayReportVM
{
    public string Title
    {
        get;
        set;
    }

    public string SubTitle
    {
        get;
        set;
    }

    public SelectedPrint PrintType
    {
        get;
        set;
    }
}

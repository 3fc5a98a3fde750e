/*
 * Registers the Android application class, which hands app construction to
 * MauiProgram.CreateMauiApp.
 */
using System;
using Android.App;
using Android.Runtime;
using Microsoft.Maui.Hosting;

namespace LanvaVel;

[Application]
public class MainApplication(IntPtr handle, JniHandleOwnership ownership)
	: MauiApplication(handle, ownership)
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}

// The launcher's command line: dotnet run --project stubs/Android.Launcher -- [data folder]
// Without a data folder the device starts fresh in a new temporary folder.
// A run stays on this machine: server discovery asks 127.0.0.1 in place of the broadcast address.
FenteTia.Discovery.FenleViasDiscovery.SearchAddress = "127.0.0.1";
var dataFolder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("android-").FullName;
var launcher = Android.Launcher.AndroidSystem.Start(dataFolder);
Console.Write(launcher.DescribeScreen());

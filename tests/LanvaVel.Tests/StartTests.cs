using Android.Launcher;
using LanvaVel.PageModels;
using LanvaVel.Pages;

// The app is one process-wide MAUI application: tests that start it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvaVel.Tests;

public class StartTests
{
    [Fact]
    public void Start_ShowsLoginPageWithItsModel_AndOnANewDeviceTheSetupWizardOverIt()
    {
        var launcher = AndroidSystem.Start(Directory.CreateTempSubdirectory("lanvavel-").FullName);

        Assert.IsType<SetupDevicePageModel>(launcher.CurrentPage.BindingContext);
        var page = Assert.IsType<LoginPage>(launcher.NavigationStack[0]);
        Assert.IsType<LoginPageModel>(page.BindingContext);
        Assert.Contains("Entry:  (placeholder: Password)", AndroidSystem.VisibleTexts(page));
        Assert.Contains("Button: Login", AndroidSystem.VisibleTexts(page));
    }
}

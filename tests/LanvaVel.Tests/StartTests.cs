using Android.Launcher;
using LanvaVel.PageModels;
using LanvaVel.Pages;

// The app is one process-wide MAUI application: tests that start it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvaVel.Tests;

public class StartTests
{
    [Fact]
    public void Start_ShowsLoginPageWithItsModel()
    {
        var launcher = AndroidSystem.Start(Directory.CreateTempSubdirectory("lanvavel-").FullName);

        var page = Assert.IsType<LoginPage>(launcher.CurrentPage);
        Assert.IsType<LoginPageModel>(page.BindingContext);
        Assert.Contains("Entry:  (placeholder: Password)", AndroidSystem.VisibleTexts(page));
        Assert.Contains("Button: Login", AndroidSystem.VisibleTexts(page));
    }
}

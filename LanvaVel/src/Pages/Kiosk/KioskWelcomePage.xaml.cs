/*
 * Shows a kiosk welcome screen that rotates a banner carousel every four seconds and pulses the
 * tapToOrderButton with a repeating scale animation. The timer raises its ticks off the UI thread,
 * so each tick is marshalled to the main thread before it reads the banners or moves the carousel.
 * OnAppearing and OnDisappearing start and stop the timer and the animation together.
 */
namespace LanvaVel.Pages.Kiosk;

public partial class KioskWelcomePage : ContentPage
{
    private System.Timers.Timer _carouselTimer;
    private int _currentIndex = 0;
    private readonly PageModels.Kiosk.KioskWelcomePageModel pm;

    public KioskWelcomePage(PageModels.Kiosk.KioskWelcomePageModel pm)
    {
        InitializeComponent();
        BindingContext = pm;
        this.pm = pm;

        _carouselTimer = new System.Timers.Timer(4000);
        _carouselTimer.Elapsed += OnCarouselTimerElapsed;
        _carouselTimer.AutoReset = true;
        _carouselTimer.Start();
    }

    private void OnCarouselTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Fewer than two banners leaves nothing to rotate, and this also avoids a modulo by
            // zero when the list is empty.
            if (pm.Banners.Count <= 1) return;

            // With 3 banners the index cycles 0→1→2→0.
            _currentIndex = (_currentIndex + 1) % pm.Banners.Count;
            CarouselBanners.Position = _currentIndex;
        });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        StartBounceAnimation();
        _carouselTimer.Start();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        StopBounceAnimation();
        _carouselTimer.Stop();
    }

    private async void StartBounceAnimation()
    {
        // Polls every 500 ms until the page is no longer busy.
        while (IsBusy)
        {
            await Task.Delay(500);
        }
        var parentAnim = new Animation();

        var scaleDown = new Animation(v => tapToOrderButton.Scale = v, 1, 0.7, Easing.Default);
        // Across the 3000 ms cycle, the button shrinks to 0.7 over 0–450 ms, bounces back over
        // 450–900 ms, then holds at 1.0 for the remaining 2100 ms.
        parentAnim.Add(0, 0.15, scaleDown);

        var bounceUp = new Animation(v => tapToOrderButton.Scale = v, 0.7, 1.0, Easing.BounceOut);
        parentAnim.Add(0.15, 0.3, bounceUp);

        var pause = new Animation(v => tapToOrderButton.Scale = 1.0, 1, 1, Easing.Default);
        parentAnim.Add(0.3, 1.0, pause);

        parentAnim.Commit(
            tapToOrderButton,
            "BounceScale",
            length: 3000,
            repeat: () => true
        );
    }

    private void StopBounceAnimation()
    {
        // The "BounceScale" name must match the name used in Commit.
        tapToOrderButton.AbortAnimation("BounceScale");
    }
}

/*
 * A label that fades its opacity from 0 to 1 over and over while it is visible and IsAnimating is
 * true. Changes to IsAnimating, AnimationTimeout or IsVisible all go through SetBlinkingState,
 * which restarts or stops one named animation, and attaching to a parent also starts it. The
 * repeat callback checks the flags and the elapsed time after each 700 ms cycle, so blinking ends
 * after AnimationTimeout has passed since the last start. StopBlinking always leaves the text
 * fully opaque.
 */
namespace LanvaVel.CustomControls;

internal class BlinkLabel : Label
{
    /// <summary>
    /// Animate, AnimationIsRunning and AbortAnimation all use this name, so they act on the same
    /// animation.
    /// </summary>
    const string BlinkAnimationName = "BlinkingBoxViewBlink";

    #region IsAnimating

    /// <summary>
    /// The default is true, so a label starts blinking as soon as it is visible and has a parent,
    /// unless a binding sets this to false.
    /// </summary>
    public static BindableProperty IsAnimatingProperty =
        BindableProperty.Create("IsAnimating",
                                typeof(bool),
                                typeof(BlinkLabel),
                                defaultValue: true,
                                defaultBindingMode: BindingMode.TwoWay,
                                propertyChanged: isAnimatedChanged);
    /// <summary>
    /// UTC start time of the current run; the repeat callback compares the elapsed time with
    /// AnimationTimeout.
    /// </summary>
    private DateTime animationStarted;

    public bool IsAnimating
    {
        get { return (bool)GetValue(IsAnimatingProperty); }
        set
        {
            if (IsAnimating == value)
            {
                return;
            }

            SetValue(IsAnimatingProperty, value);
            OnPropertyChanged(nameof(IsAnimating));
        }
    }

    #endregion

    #region AnimationTimeout

    /// <summary>
    /// The default of TimeSpan.MaxValue means the elapsed-time check never stops the loop in
    /// practice.
    /// </summary>
    public static BindableProperty AnimationTimeoutProperty =
        BindableProperty.Create("AnimationTimeout",
                                typeof(TimeSpan),
                                typeof(BlinkLabel),
                                defaultValue: TimeSpan.MaxValue,
                                propertyChanged: animationTimeoutChanged);

    public TimeSpan AnimationTimeout
    {
        get { return (TimeSpan)GetValue(AnimationTimeoutProperty); }
        set
        {
            if (TimeSpan.Equals(AnimationTimeout, value))
            {
                return;
            }

            SetValue(AnimationTimeoutProperty, value);
            OnPropertyChanged(nameof(AnimationTimeout));
        }
    }

    #endregion

    protected override void OnParentChanged()
    {
        base.OnParentChanged();

        if (IsVisible && IsAnimating)
        {
            StartBlinking();
        }
    }

    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(IsVisible))
        {
            SetBlinkingState();
        }
    }

    void SetBlinkingState()
    {
        if (IsVisible && IsAnimating)
        {
            // A running animation is aborted first so the start time and the cycle reset, for
            // example after a new timeout is set.
            if (this.AnimationIsRunning(BlinkAnimationName))
            {
                StopBlinking();
            }

            StartBlinking();
        }
        else
        {
            StopBlinking();
        }
    }

    void StartBlinking()
    {
        // Each repeat starts again at 0, so the label drops to transparent and then ramps back to
        // opaque with sine easing.
        var animation = new Animation(animate, 0, 1, Easing.SinInOut, null);
        animationStarted = DateTime.UtcNow;
        this.Animate(BlinkAnimationName, animation, length: 700,
               repeat: () =>
               IsVisible && IsAnimating && DateTime.UtcNow.Subtract(animationStarted) < AnimationTimeout);
    }

    void StopBlinking()
    {
        this.AbortAnimation(BlinkAnimationName);
        // Aborting leaves the opacity at whatever point the cycle had reached, so it is set back
        // to 1 here.
        Opacity = 1;
    }

    /// <summary>
    /// Any bindable that is not a BlinkLabel is ignored.
    /// </summary>
    private static void isAnimatedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as BlinkLabel)?.SetBlinkingState();
    }

    private static void animationTimeoutChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as BlinkLabel)?.SetBlinkingState();
    }

    private void animate(double d)
    {
        Opacity = d;
    }
}

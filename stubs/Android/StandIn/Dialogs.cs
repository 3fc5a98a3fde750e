// Stands in for the person at the screen when the app shows an alert, an action sheet or a prompt:
// each dialog takes the next answer from a queue that a test or the launcher fills. A dialog with no
// answer queued stays on screen (Dialogs.Showing) until Answer is called.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Android.StandIn;

public static class Dialogs
{
    public sealed class Dialog
    {
        /// <summary>"Alert", "ActionSheet" or "Prompt".</summary>
        public string Kind { get; init; }
        public string Title { get; init; }
        public string Message { get; init; }
        /// <summary>The buttons offered, in the order shown.</summary>
        public IReadOnlyList<string> Buttons { get; init; }
        internal Action<string> Complete { get; init; }

        public override string ToString() =>
            $"{Kind}: {Title} | {Message} | [{string.Join("] [", Buttons.Where(b => b != null))}]";
    }

    static readonly Queue<string> answers = new();
    static readonly List<Dialog> showing = new();

    /// <summary>Every dialog shown so far, oldest first.</summary>
    public static readonly List<Dialog> Shown = new();

    /// <summary>The dialogs on screen waiting for an answer, oldest first.</summary>
    public static IReadOnlyList<Dialog> Showing
    {
        get { lock (answers) return showing.ToArray(); }
    }

    /// <summary>
    /// Answers the oldest dialog on screen, or the next one shown. For an alert the answer is the text of
    /// the button pressed; for an action sheet the button's text; for a prompt the text typed (null
    /// presses cancel).
    /// </summary>
    public static void Answer(string answer)
    {
        Dialog dialog;
        lock (answers)
        {
            if (showing.Count == 0)
            {
                answers.Enqueue(answer);
                return;
            }
            dialog = showing[0];
            showing.RemoveAt(0);
        }
        dialog.Complete(answer);
    }

    /// <summary>Drops queued answers, dialogs on screen and the record of shown dialogs.</summary>
    public static void Reset()
    {
        lock (answers)
        {
            answers.Clear();
            showing.Clear();
            Shown.Clear();
        }
    }

    static void Show(Dialog dialog)
    {
        bool answered;
        string answer = null;
        lock (answers)
        {
            Shown.Add(dialog);
            answered = answers.TryDequeue(out answer);
            if (!answered)
                showing.Add(dialog);
        }
        if (answered)
            dialog.Complete(answer);
    }

    internal static Task<bool> Alert(Page page, AlertArguments args)
    {
        var result = new TaskCompletionSource<bool>();
        Show(new Dialog
        {
            Kind = "Alert", Title = args.Title, Message = args.Message, Buttons = new[] { args.Accept, args.Cancel },
            Complete = answer => result.TrySetResult(args.Accept != null && answer == args.Accept),
        });
        return result.Task;
    }

    internal static Task<string> ActionSheet(Page page, ActionSheetArguments args)
    {
        var result = new TaskCompletionSource<string>();
        Show(new Dialog
        {
            Kind = "ActionSheet", Title = args.Title, Message = null,
            Buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Array.Empty<string>()).Append(args.Cancel).ToArray(),
            Complete = answer => result.TrySetResult(answer),
        });
        return result.Task;
    }

    internal static Task<string> Prompt(Page page, PromptArguments args)
    {
        var result = new TaskCompletionSource<string>();
        Show(new Dialog
        {
            Kind = "Prompt", Title = args.Title, Message = args.Message, Buttons = new[] { args.Accept, args.Cancel },
            Complete = answer => result.TrySetResult(answer),
        });
        return result.Task;
    }
}

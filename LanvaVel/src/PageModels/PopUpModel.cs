using System.Windows.Input;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// What PopUpPage asks for and where the answer goes: ExecutedCommand runs with this model once
    /// ObjectValue holds the typed text, and WaitResult gets the text (null when cancelled).
    /// </summary>
    public class PopUpModel
    {
        public enum InputType { Text, Integer, Decimal }

        public string TitlePage { get; set; }

        /// <summary>
        /// The keyboard shown: Text a full keyboard, Integer and Decimal the number pad.
        /// </summary>
        public InputType typeKeyboard { get; set; }

        /// <summary>
        /// What the value must be: Integer takes no decimal point.
        /// </summary>
        public InputType ObjectType { get; set; }

        public string ObjectValue { get; set; }

        public ICommand ExecutedCommand { get; set; }

        public object ItemParameter { get; set; }

        public TaskCompletionSource<string> WaitResult { get; set; }

        /// <summary>
        /// The popup closes itself once the value is given.
        /// </summary>
        public bool PopOnSelection { get; set; } = true;
    }
}

namespace LanvaVel.PageModels
{
    #region Namespace Imports

    using System;
    using System.Windows.Input;
    using FreshMvvm.Maui;
    using LanvaVel.Models;
    using LanvaVel.Services;
    using Microsoft.Maui.Controls;

    #endregion

    /// <summary>
    ///     Class PopUpPageModel.
    /// </summary>
    /// <seealso cref="FreshBasePageModel" />
    public class PopUpPageModel : FreshBasePageModel
    {
        #region Fields

        /// <summary>
        /// Holds the popup model passed in through Init; Init never leaves it null because a
        /// missing or wrongly typed init object is replaced with a new PopUpModel.
        /// </summary>
        private PopUpModel _model;
        private string _inputValue;
        private bool _popOnSelection = true;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the model the popup is bound to.
        /// </summary>
        /// <value>The popup model.</value>
        public PopUpModel BindingModel
        {
            get
            {
                return _model;
            }
            set
            {
                // Assigning the same instance again raises no change notifications.
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;
                // NumberCommand is re-announced because its body reads BindingModel.ObjectType to
                // decide whether a decimal point is allowed.
                RaisePropertyChanged(nameof(NumberCommand));
                RaisePropertyChanged(nameof(BindingModel));
            }
        }

        /// <summary>
        ///     Gets or sets the entered value.
        /// </summary>
        /// <value>The entered value.</value>
        public string InputValue
        {
            get
            {
                return _inputValue;
            }
            set
            {
                // Ordinal comparison means only an exact text change re-raises the command and
                // value notifications.
                if (string.Equals(_inputValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _inputValue = value;
                RaisePropertyChanged(nameof(NumberCommand));
                RaisePropertyChanged(nameof(BackspaceCommand));
                RaisePropertyChanged(nameof(InputValue));
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the page is closed when a value is confirmed.
        /// </summary>
        /// <value><c>true</c> if the page is closed on confirmation; otherwise, <c>false</c>.</value>
        public bool PopOnSelection
        {
            get
            {
                return _popOnSelection;
            }
            set
            {
                if (_popOnSelection == value) return;
                _popOnSelection = value;
                RaisePropertyChanged(nameof(PopOnSelection));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="PopUpPageModel" /> class.
        /// </summary>
        public PopUpPageModel()
        {
            // Starts empty rather than null so that Trim, Contains and Length in the commands
            // never meet a null value.
            InputValue = string.Empty;
        }

        #endregion

        #region Public Overrides

        /// <inheritdoc />
        public override void Init(object initData)
        {
            // Any init object that is not a PopUpModel gives null here, and the next line turns
            // that into a default model.
            BindingModel = initData as PopUpModel;
            BindingModel ??= new PopUpModel();
            // Copied once from the model at init; changing BindingModel later does not update it.
            PopOnSelection = BindingModel.PopOnSelection;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand => new Command(async () =>
        {
            // Cancel closes the page first and then completes any awaiting caller with null, which
            // marks a cancelled entry.
            await PopPageModel(false, false, false);
            BindingModel.WaitResult?.TrySetResult(null);
        });

        /// <summary>
        ///     Gets the ok command.
        /// </summary>
        /// <value>The ok command.</value>
        public ICommand OkCommand => new Command(async () =>
        {
            // Empty value is not valid
            if (InputValue.Trim().Equals(string.Empty))
            {
                // A blank or whitespace-only entry is ignored and the page stays open.
                return;
            }

            try
            {
                // The raw text is handed over as entered; no number parsing happens here.
                BindingModel.ObjectValue = InputValue;
                BindingModel.ExecutedCommand?.Execute(BindingModel);

                if (PopOnSelection)
                {
                    await PopPageModel(false, false, false);
                }

                // Completed after the optional pop, so a waiting caller resumes with the entered
                // text. If a step above throws, the catch passes the error on to WaitResult.
                BindingModel.WaitResult?.SetResult(InputValue);
            }
            catch (Exception ex)
            {
                BindingModel.WaitResult?.TrySetException(ex);
            }
        });

        /// <summary>
        ///     Gets the number command.
        /// </summary>
        /// <value>The number command.</value>
        public ICommand NumberCommand => new Command<object>(o =>
        {
            var num = o as string;
            // Rejects a second decimal point, and any decimal point for integer input, so "1.2"
            // can grow to "1.25" but never to "1.2.5".
            if ((InputValue.Contains(".") && num.Equals(".")) || (BindingModel.ObjectType == PopUpModel.InputType.Integer && num.Equals(".")))
            {
                return;
            }

            InputValue += num;
        });

        /// <summary>
        ///     Gets the backspace command.
        /// </summary>
        /// <value>The backspace command.</value>
        public ICommand BackspaceCommand => new Command(() =>
        {
            if (InputValue.Length > 0)
            {
                // Removes one character from the end, for example "12.5" becomes "12.".
                InputValue = InputValue.Substring(0, InputValue.Length - 1);
            }
        });

        #endregion

        #region Nested type: NumberInKeyboard

        public class NumberInKeyboard
        {
            #region Public Properties

            /// <summary>
            ///     Gets or sets the name of the num.
            /// </summary>
            /// <value>The name of the num.</value>
            public string Num { get; set; }

            #endregion
        }

        #endregion
    }
}

using CommunityToolkit.Mvvm.Input;
using System.Globalization;
using System.Windows.Input;

namespace LanvaVel.CustomControls;

/// <summary>
/// Collection of commands for the view
/// </summary>
partial class FullKeyboardView
{
	/// <summary>
	/// Command to add a letter at the end of the text propert of this view
	/// </summary>
	[RelayCommand]
	public void Key(char c)
	{
		// The flag is cleared on use, so only the first key after it is set replaces the text.
		if (ReplaceOnFirstKey) { Text = ""; ReplaceOnFirstKey = false; }
		// Only a separator directly after another is dropped: "12," plus "," stays "12,".
		if (Text?.Length > 0 && c == CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator[0] && Text[Text.Length - 1] == c) return;
		Text += c;
	}

    /// <summary>
    /// Command to add a string at the end of the text propert of this view
    /// </summary>
    [RelayCommand]
    public void T9Key(string c)
    {
		if (lastT9Command == null) lastT9Command = c;
		var isDifferentKey = c != lastT9Command;

		var isQuickRepeat = !isDifferentKey && DateTime.Now.Subtract(lastKeyCommand).TotalMilliseconds < 1000;
		if (!isQuickRepeat) t9CharIndex = 0;

        // The same key again within 1000 ms replaces the last character with the next letter, so
        // "ABC" tapped three times quickly yields "C". lastKeyCommand starts at DateTime's
        // default, so the first tap always appends.
        if (isQuickRepeat)
		{
			if (Text.Length > 0)
			{
				Text = Text.Remove(Text.Length - 1);
				Text += c[t9CharIndex];
			} else
			{
                Text += c[t9CharIndex];
            }
		} else
		{
            Text += c[t9CharIndex];
		}

		// Wraps after the last letter, so a fourth quick tap on "ABC" gives "A" again.
		if (t9CharIndex < c.Length - 1) t9CharIndex++;
		else t9CharIndex = 0;
		lastT9Command = c;
		lastKeyCommand = DateTime.Now;
    }
    /// <summary>
    /// Command to switch to the numpad. Also Used internally to switch to it.
    /// </summary>
    public ICommand SwitchNumericCommand => new Command(() =>
	{
		if (numericView == null)
			GenerateNumPadView();

		Content = numericView;
	});

	/// <summary>
	/// Command to switch to the language with the active keyboard.
	/// </summary>
	[RelayCommand]
	public void SwitchLang()
	{
		if (Lang == "GR")
		{
			LanguageLetters = QuertyLETTERS_EN;
			Lang = "EN";
		}
		else
		{
			LanguageLetters = QuertyLETTERS_GR;
			Lang = "GR";
		}
		OnPropertyChanged(nameof(LanguageLetters));
		OnPropertyChanged(nameof(TextKeyboardText));

		if (Content == quertyView)
		{
			// Bounded by both lengths; the Greek and the English string both have 30 characters.
			for (int i = 0; i < LanguageLetters.Length && i < QuertyButtons.Count; i++)
			{
				QuertyButtons[i].Text = LanguageLetters[i].ToString();
				QuertyButtons[i].CommandParameter = LanguageLetters[i];
			}
		}
	}

	/// <summary>
	/// Command to switch back to the keyboard. Also used internally to switch back from numericView
	/// </summary>
	public ICommand SwitchToKeyboardCommand => new Command(() =>
	{
		// An existing view is reused; the T9 setting is read only when neither has been built.
		if (quertyView != null)
		{
			Content = quertyView;
		} else if (T9View != null)
		{
			Content = T9View;
		} else
		{
			if (App.Model.AppSettings.UseT9KeyboardSetting)
			{
				GenerateT9View();
				Content = T9View;
			}
			else
			{
				GenerateQuertyView();
				Content = quertyView;
			}
		}
	});

	/// <summary>
	/// Placeholder command, does nothing.
	/// </summary>
	public ICommand SHIFTCommand => new Command(() =>
	{
	});

	/// <summary>
	/// Placeholder command, does nothing.
	/// </summary>
	public ICommand CAPSCommand => new Command(() =>
	{
	});

	/// <summary>
	/// Command to delete the last inserted character at the end of the text property of this view
	/// </summary>
	public ICommand BackspaceCommand => new Command(() =>
	{
		// A single character, empty text and null text all end as an empty string.
		if (Text?.Length > 1)
		{
			Text = Text.Remove(Text.Length - 1);
		}
		else
		{
			Text = string.Empty;
		}
	});
}

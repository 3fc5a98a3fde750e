/*
 * Builds an on-screen keyboard control that can show one of three grid layouts (QWERTY, T9 or
 * numpad) and swaps the chosen one into Content. The first size allocation with no Content calls
 * InitView, which picks the language and then the layout from KeyboardType and the app's T9
 * setting; other layouts are built later, on demand, by the switch commands. Every generated grid
 * uses this view as its BindingContext, so string bindings such as "Lang" or the T9LETTERS names
 * resolve against these properties. Setters skip equal values and raise change notifications for
 * dependent properties, which is how a language switch re-labels bound buttons.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Windows.Input;

namespace LanvaVel.CustomControls;

partial class FullKeyboardView : ContentView
{
	/// <summary>
	/// The QWERTY keyboard has a fixed layout of keys.
	/// This constant contains all letters in correct order (from left to right, top to bottom)
	/// </summary>
	const string QuertyLETTERS_EN = "QWERTYUIOPASDFGHJKL;ZXCVBNM,./";
	/// <summary>
	/// Holds 30 characters, like the English string: ten per row over three rows, so index i lands
	/// on the same button in either language and SwitchLang can relabel QuertyButtons by index.
	/// </summary>
	const string QuertyLETTERS_GR = ";ςΕΡΤΥΘΙΟΠΑΣΔΦΓΗΞΚΛ?ΖΧΨΩΒΝΜ,./";
	/// <summary>
	/// Each layout is cached after its first generation and stays null until then; the switch
	/// commands reuse a cached grid instead of rebuilding it.
	/// </summary>
	Microsoft.Maui.Controls.View numericView;
	Microsoft.Maui.Controls.View quertyView;
	Microsoft.Maui.Controls.View T9View;

	/// <summary>
	/// Each T9LETTERS property returns the letter set for one T9 key, which is sent whole to
	/// T9KeyCommand. T9Key cycles through it on quick repeats. The English sets on keys 6 and 8
	/// have four letters, while every Greek set has three.
	/// </summary>
	public string T9LETTERS_1
	{
		get
		{
			if (Lang == "GR") return "ΑΒΓ";
			return "ABC";
		}
	}

	public string T9LETTERS_2
	{
		get
		{
			if (Lang == "GR") return "ΔΕΖ";
			return "DEF";
		}
	}

	public string T9LETTERS_3
	{
		get
		{
			if (Lang == "GR") return "ΗΘΙ";
			return "GHI";
		}
	}

	public string T9LETTERS_4
	{
		get
		{
			if (Lang == "GR") return "ΚΛΜ";
			return "JKL";
		}
	}

	public string T9LETTERS_5
	{
		get
		{
			if (Lang == "GR") return "ΝΞΟ";
			return "MNO";
		}
	}

	public string T9LETTERS_6
	{
		get
		{
			if (Lang == "GR") return "ΠΡΣ";
			return "PQRS";
		}
	}

	public string T9LETTERS_7
	{
		get
		{
			if (Lang == "GR") return "ΤΥΦ";
			return "TUV";
		}
	}

	public string T9LETTERS_8
	{
		get
		{
			if (Lang == "GR") return "ΧΨΩ";
			return "WXYZ";
		}

	}

	/// <summary>
	/// Runs from OnSizeAllocated while Content is null. It must set LanguageLetters before
	/// GenerateQuertyView, which reads that string to create its buttons.
	/// </summary>
	void InitView()
	{
		// lastLang is static, so it is shared by every instance. Seeding it with "GR" means a view
		// whose Lang was never set starts in Greek.
		if (lastLang == string.Empty) lastLang = "GR";
		if (Lang == string.Empty) Lang = lastLang;

		// Any value other than "GR", including "EN", selects the English letter string.
		if (Lang == "GR")
		{
			LanguageLetters = QuertyLETTERS_GR;
		}
		else {
			LanguageLetters = QuertyLETTERS_EN;
		}

		// Only the layout shown first is built here. For example, a NumPad view builds no text
		// grid until SwitchToKeyboardCommand runs.
		if (KeyboardType == KeyboardTypes.NumPad)
		{
			GenerateNumPadView();
			Content = numericView;
		}
		else
		{
			if (App.Model.AppSettings.UseT9KeyboardSetting)
			{
                GenerateT9View();
                Content = T9View;
			} else {
                GenerateQuertyView();
                Content = quertyView;
            }
		}
    }
	/// <summary>
	/// BindableProperty for the text typed in this view
	/// IMPORTANT: Use <see cref="ReplaceOnFirstKeyProperty"/> to determine whether the existing text is replaced on the first keypress
	/// </summary>
	public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FullKeyboardView), string.Empty, BindingMode.TwoWay, propertyChanged: textChanged);
	
	/// <summary>
	/// Is the check, if <paramref name="bindable"/>[<see cref="TextProperty"/>] has changed with MAUI's lowlevel properties
	/// </summary>
	static void textChanged(BindableObject bindable, object oldValue, object newValue) => (bindable as FullKeyboardView).Text = newValue?.ToString();

	/// <summary>
	/// The text property of the control
	/// </summary>
	public string Text
	{
		get { return (string)GetValue(TextProperty); }
		set
		{
			// The ordinal equality check ends a loop: SetValue fires textChanged, which assigns
			// Text again with the same value and returns here at once.
			if (string.Equals(Text, value, StringComparison.Ordinal))
                return;

			// The extra notifications re-announce the command properties. Each of those getters
			// builds a new Command object on every read.
			SetValue(TextProperty, value);
			this.OnPropertyChanged(nameof(Text));
			this.OnPropertyChanged(nameof(BackspaceCommand));
			this.OnPropertyChanged(nameof(SwitchNumericCommand));
			this.OnPropertyChanged(nameof(SwitchToKeyboardCommand));
			this.OnPropertyChanged(nameof(KeyCommand));
			this.OnPropertyChanged(nameof(T9KeyCommand));
		}
	}

	#region KeyboardTypes enum
	/// <summary>
	/// The supported keyboard types
	/// </summary>
	public enum KeyboardTypes
	{
		/// <summary>
		/// The QWERTY keyboard
		/// </summary>
		Qwerty,
		/// <summary>
		/// The normal numeric pad
		/// </summary>
		NumPad
	}
	#endregion

	/// <summary>
	/// Gets/Sets the language. Accepts GR or EN. Used to initially render the correct layout and if <see cref="AllowUserSwitchView"/> is true, 
	/// it keeps track of the currently used language
	/// </summary>
	public string Lang
	{
		get => (string)GetValue(LangProperty);
		set
		{
			// After the change, the T9 and numpad button labels refresh through the notifications
			// below, because their bindings read the Lang-dependent getters.
			if (string.Equals(Lang, value, StringComparison.Ordinal)) return;
			SetValue(LangProperty, value);
			OnPropertyChanged(nameof(T9LETTERS_1));
			OnPropertyChanged(nameof(T9LETTERS_2));
			OnPropertyChanged(nameof(T9LETTERS_3));
			OnPropertyChanged(nameof(T9LETTERS_4));
			OnPropertyChanged(nameof(T9LETTERS_5));
			OnPropertyChanged(nameof(T9LETTERS_6));
			OnPropertyChanged(nameof(T9LETTERS_7));
			OnPropertyChanged(nameof(T9LETTERS_8));
			OnPropertyChanged(nameof(TextKeyboardText));
			OnPropertyChanged(nameof(SwitchLangCommand));
			OnPropertyChanged(nameof(SwitchToKeyboardCommand));
			OnPropertyChanged(nameof(SwitchNumericCommand));
			OnPropertyChanged(nameof(Lang));
		}
	}

    /// <summary>
    /// The default empty string is what InitView treats as "not set" and replaces with lastLang.
    /// </summary>
    public static BindableProperty LangProperty = BindableProperty.Create(nameof(Lang), typeof(string), typeof(FullKeyboardView),
	   defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

    private static string lastLang = string.Empty;


    /// <summary>
    /// Gets / sets the view's keyboard type
    /// </summary>
    public KeyboardTypes KeyboardType
	{
		get => (KeyboardTypes)GetValue(KeyboardTypeProperty);
		set
		{
			if (KeyboardType == value)
				return;

			SetValue(KeyboardTypeProperty, value);
			OnPropertyChanged();
		}
	}
	/// <summary>
	/// The propertyChanged callback lets a later change of KeyboardType swap the visible layout at
	/// runtime.
	/// </summary>
	public static BindableProperty KeyboardTypeProperty = BindableProperty.Create(nameof(KeyboardTypes), typeof(KeyboardTypes), typeof(FullKeyboardView), KeyboardTypes.Qwerty, defaultBindingMode: BindingMode.OneWay, propertyChanged: keyboardTypeChanged);


    static void keyboardTypeChanged(BindableObject bindable, object oldValue, object newValue)
	{
        var h = bindable as FullKeyboardView;
        if (h == null) return;
        // Before InitView has run there is nothing to swap, and InitView reads KeyboardType itself
        // anyway.
        if (h.Content == null) return;

        if (oldValue == newValue)
			return;

		switch ((KeyboardTypes) newValue)
		{
			// Qwerty goes through SwitchToKeyboardCommand. That command prefers an existing QWERTY
			// grid, then an existing T9 grid, and otherwise builds one according to the T9
			// setting.
			case KeyboardTypes.Qwerty:
                h.SwitchToKeyboardCommand?.Execute(null);
				break;
			case KeyboardTypes.NumPad:
                h.SwitchNumericCommand?.Execute(null);
				break;
		}
	}

	/// <summary>
	/// BindableProperty for the replacement of the text on first keypress
	/// </summary>
	public static BindableProperty ReplaceOnFirstKeyProperty = BindableProperty.Create(nameof(ReplaceOnFirstKey), typeof(bool), typeof(FullKeyboardView), false, defaultBindingMode: BindingMode.OneWay);
	/// <summary>
	/// True, if the entered text should be replaced on the first keypress, otherwise false.
	/// </summary>
	public bool ReplaceOnFirstKey
	{
		// Key checks this flag and clears it on the first press. Only that first keypress wipes
		// the existing Text; later keys append to it.
		get { return (bool)GetValue(ReplaceOnFirstKeyProperty); }
		set
		{
			if (ReplaceOnFirstKey == value) return;
			SetValue(ReplaceOnFirstKeyProperty, value);
			OnPropertyChanged(nameof(KeyCommand));
			OnPropertyChanged(nameof(SwitchNumericCommand));
			OnPropertyChanged(nameof(SwitchToKeyboardCommand));
			OnPropertyChanged(nameof(ReplaceOnFirstKey));
		}
	}

	/// <summary>
	/// Gets the text for the Text-Keyboard button in the NumPad
	/// </summary>
	public string TextKeyboardText
	{
		// Label for the numpad button that returns to the text keyboard. It tracks Lang in the
		// same way as the first T9 key.
		get
		{
			if (Lang == "GR") return "ΑΒΓ";
			return "ABC";
		}
	}


	/// <summary>
	/// Gets/sets the available letters of the Query
	/// </summary>
	public string LanguageLetters
	{
		// Backed by the plain field fyz rather than a BindableProperty. It stays null until
		// InitView or SwitchLang assigns it.
		get => fyz;
		set
		{
			if (string.Equals(fyz, value, StringComparison.Ordinal))
				return;

			fyz = value;

			OnPropertyChanged(nameof(SwitchToKeyboardCommand));
			OnPropertyChanged(nameof(SwitchNumericCommand));
			OnPropertyChanged(nameof(SwitchLangCommand));
			OnPropertyChanged(nameof(LanguageLetters));
		}
	}
	string fyz;


	/// <summary>
	/// Gets/sets whether the user is allowed to switch between keyboard and numpad
	/// </summary>
	public bool AllowUserSwitchView
	{
		// Read only when the numpad is generated. Changing it later does not alter a numpad grid
		// that has already been built.
		get => (bool)GetValue(AllowUserSwitchViewProperty);
		set
		{
			if (AllowUserSwitchView == value)
				return;

			SetValue(AllowUserSwitchViewProperty, value);
			OnPropertyChanged(nameof(SwitchNumericCommand));
			OnPropertyChanged(nameof(SwitchToKeyboardCommand));
			OnPropertyChanged(nameof(AllowUserSwitchView));
		}
	}
	public static BindableProperty AllowUserSwitchViewProperty = BindableProperty.Create(nameof(AllowUserSwitchView), typeof(bool), typeof(FullKeyboardView), true, BindingMode.OneTime);

	/// <summary>
	/// Used only by GenerateNumPadView, and there only when AllowUserSwitchView is false.
	/// </summary>
	public bool ShowBackspace
	{
		get => (bool)GetValue(ShowBackspaceProperty);
		set
		{
			if (ShowBackspace == value)
				return;

			SetValue(ShowBackspaceProperty, value);
			OnPropertyChanged(nameof(SwitchNumericCommand));
			OnPropertyChanged(nameof(SwitchToKeyboardCommand));
			OnPropertyChanged(nameof(ShowBackspace));
		}
	}
	public static BindableProperty ShowBackspaceProperty = BindableProperty.Create(nameof(ShowBackspace), typeof(bool), typeof(FullKeyboardView), true, BindingMode.OneTime);
	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// The Content null check makes this initialize once; later size changes keep the current
		// layout.
		if (Content == null) InitView();
	}

	/// <summary>
	/// Generates the View for the full QWERTY keyboard
	/// </summary>
	void GenerateQuertyView()
	{
		// The layout has eleven columns. Column 0 is 1.7 stars wide and holds CAPS, SHIFT and part
		// of "123"; the ten one-star columns hold the letters.
		var mainGrid = new Grid();
		mainGrid.RowSpacing = mainGrid.ColumnSpacing = 5d;

		var cols = new ColumnDefinitionCollection()
		{
			new(){ Width = new(1.7, GridUnitType.Star) },
			new(){ Width = new(1, GridUnitType.Star) },//Q
			new(){ Width = new(1, GridUnitType.Star) },//W
			new(){ Width = new(1, GridUnitType.Star) },//E
			new(){ Width = new(1, GridUnitType.Star) },//R
			new(){ Width = new(1, GridUnitType.Star) },//T
			new(){ Width = new(1, GridUnitType.Star) },//Y
			new(){ Width = new(1, GridUnitType.Star) },//U
			new(){ Width = new(1, GridUnitType.Star) },//I
			new(){ Width = new(1, GridUnitType.Star) },//O
			new(){ Width = new(1, GridUnitType.Star) },//P
		};

		var rows = new RowDefinitionCollection();
		for (int i = 0; i < 3; i++)
			rows.Add(new() { Height = new(1, GridUnitType.Star) });
		// Three letter rows plus a fourth row for the 123, language, space and backspace buttons.
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		mainGrid.ColumnDefinitions = cols;
		mainGrid.RowDefinitions = rows;


		//quick access to the generated control, to change the text in a different language at runtime
		if (QuertyButtons == null)
		{
			// The capacity comes from the letter count, 30 for either language.
			QuertyButtons = new(LanguageLetters.Length);
		}

		// Letters start at column 1 because column 0 holds the modifier buttons. For example, i=9
		// ('P' in English) lands at column 10 of row 0, so the wrap sends i=10 ('A') to column 1
		// of row 1, and i=29 ends at column 10 of row 2.
		var currCol = 1;
		var currRow = 0;
		for (int i = 0; i < LanguageLetters.Length; i++)
		{
			var button = new Button
			{
				Command = KeyCommand,
				Padding = 0,
				Text = LanguageLetters[i].ToString(),
				CommandParameter = LanguageLetters[i],
			};
			mainGrid.Children.Add(button);
			Grid.SetColumn(button, currCol);
			Grid.SetRow(button, currRow);
			if (currCol == 10)
			{
				currRow += 1;
				currCol = 1;
			}
			else
			{
				currCol += 1;
			}
			// Buttons are stored in letter order, which is the index that SwitchLang relies on
			// when it rewrites Text and CommandParameter.
			QuertyButtons.Add(button);
		}

		// Grid.Add takes the column first, then the row, so CAPS sits at column 0, row 1 and SHIFT
		// at column 0, row 2.
		mainGrid.Add(new Button() { Text = "CAPS", Command = CAPSCommand }, 0, 1);
		mainGrid.Add(new Button()
		{
			Text = "SHIFT",
			Command = SHIFTCommand,
			ImageSource = new FontImageSource()
			{
				Glyph = "\uF357",
				FontFamily = "FontAwesome"
			},
			ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 1)
		}, 0, 2);

		var t9Swkitch = new Button() { Text = "123", Command = SwitchNumericCommand };
		// The last row has index 3. Spanning two columns puts "123" across columns 0 and 1.
		mainGrid.Add(t9Swkitch, 0, mainGrid.RowDefinitions.Count - 1);
		Grid.SetColumnSpan(t9Swkitch, 2);

		var langSwitch = new Button() { Command = SwitchLangCommand };
		// The text is bound to Lang, so the button shows the current language code and updates
		// when SwitchLang changes it.
		langSwitch.SetBinding(Button.TextProperty, "Lang");
		mainGrid.Add(langSwitch, 2, mainGrid.RowDefinitions.Count - 1);
		var spaceBtn = new Button() { Text = "SPACE", Command = KeyCommand, CommandParameter = ' ' };
		mainGrid.Add(spaceBtn, 3, mainGrid.RowDefinitions.Count - 1);
		// Space spans columns 3 to 7, and backspace below spans columns 9 and 10.
		Grid.SetColumnSpan(spaceBtn, 5);

		var backspaceBtn = new Button()
        {
            ImageSource = new FontImageSource()
			{
				Glyph = "\uF053",
				FontFamily = "FontAwesome"
			},
			Command = BackspaceCommand
        };
		mainGrid.Add(backspaceBtn, 9, mainGrid.RowDefinitions.Count - 1);
		Grid.SetColumnSpan(backspaceBtn, 2);


		// Without this, the string bindings on the language button would have no source to resolve
		// against.
		mainGrid.BindingContext = this;
		quertyView = mainGrid;
	}


	/// <summary>
	/// Generates the view for the T9-layout keyboard
	/// </summary>
	void GenerateT9View()
	{
		var mainGrid = new Grid();
		mainGrid.ColumnSpacing = 3d;
		mainGrid.RowSpacing = 3d;

		// Three equal columns, since each has the same star weight.
		var cols = new ColumnDefinitionCollection()
		{
			new(){ Width = new(27, GridUnitType.Star) },
			new(){ Width = new(27, GridUnitType.Star) },
			new(){ Width = new(27, GridUnitType.Star) },
		};

		var rows = new RowDefinitionCollection();
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });

		//Create Button 1
		var button_1 = new Button { Command = T9KeyCommand };
		// Text and CommandParameter are bound to the same property, so after a language switch the
		// button both shows and sends the new letter set.
		button_1.SetBinding(Button.TextProperty, nameof(T9LETTERS_1));
		button_1.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_1));
		mainGrid.Add(button_1, 0, 0);

		//Create Button 2
		var button_2 = new Button { Command = T9KeyCommand };
		button_2.SetBinding(Button.TextProperty, nameof(T9LETTERS_2));
		button_2.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_2));
		mainGrid.Add(button_2, 1, 0);

		//Create Button 3
		var button_3 = new Button { Command = T9KeyCommand };
		button_3.SetBinding(Button.TextProperty, nameof(T9LETTERS_3));
		button_3.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_3));
		mainGrid.Add(button_3, 2, 0);

        //Create Button 4
        var button_4 = new Button { Command = T9KeyCommand };
		button_4.SetBinding(Button.TextProperty, nameof(T9LETTERS_4));
		button_4.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_4));
		mainGrid.Add(button_4, 0, 1);

		//Create Button 5
		var button_5 = new Button { Command = T9KeyCommand };
		button_5.SetBinding(Button.TextProperty, nameof(T9LETTERS_5));
		button_5.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_5));
		mainGrid.Add(button_5, 1, 1);

		//Create Button 6
		var button_6 = new Button { Command = T9KeyCommand };
		button_6.SetBinding(Button.TextProperty, nameof(T9LETTERS_6));
		button_6.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_6));
		mainGrid.Add(button_6, 2, 1);

        //Create Button 7
        var button_7 = new Button { Command = T9KeyCommand };
		button_7.SetBinding(Button.TextProperty, nameof(T9LETTERS_7));
		button_7.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_7));
		mainGrid.Add(button_7, 0, 2);

		//Create Button 8
		var button_8 = new Button { Command = T9KeyCommand };
		button_8.SetBinding(Button.TextProperty, nameof(T9LETTERS_8));
		button_8.SetBinding(Button.CommandParameterProperty, nameof(T9LETTERS_8));
		mainGrid.Add(button_8, 1, 2);

		//Create Backspace Button
		mainGrid.Add(new Button() { Text = "\uF053", FontFamily = "FontAwesome", Command = BackspaceCommand }, 2, 2);

        //Creating Sub-Grid
        var subGrid = new Grid();
		// The sub-grid splits the bottom-left cell into two equal halves, one for "123" and one
		// for the language button, using the main grid's column spacing.
		subGrid.ColumnSpacing = mainGrid.ColumnSpacing;
		subGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star));

		var switch123 = new Button() { Command = SwitchNumericCommand, Text = "123" };
		subGrid.Add(switch123, 0);
		var langSwitch = new Button() { Command = SwitchLangCommand };
		langSwitch.SetBinding(Button.TextProperty, "Lang");
		subGrid.Add(langSwitch, 1);

		mainGrid.Add(subGrid, 0, 3);

        //Create Button Spacebar
        var spaceBtn = new Button { Text = "SPACE", Command = T9KeyCommand, CommandParameter = " " };
		mainGrid.Add(spaceBtn, 1, 3);
		Grid.SetColumnSpan(spaceBtn, 1);

		//Create Button Comma
		var commaBtn = new Button() { Text = ".,", Command = T9KeyCommand, CommandParameter = ".," };
		mainGrid.Add(commaBtn, 2, 3);

        mainGrid.BindingContext = this;
        T9View = mainGrid;
	}


	/// <summary>
	/// Generates the view for the numpad
	/// </summary>
	void GenerateNumPadView()
	{
		var mainGrid = new Grid();
		// The numpad is a 3x4 grid: rows 0 to 2 hold the digits 1 to 9, and row 3 holds the switch
		// or backspace cell, 0, and the decimal separator.
		mainGrid.ColumnSpacing = mainGrid.RowSpacing = 5;

		var cols = new ColumnDefinitionCollection()
		{
			new(){ Width = new(1, GridUnitType.Star) },
			new(){ Width = new(1, GridUnitType.Star) },
			new(){ Width = new(1, GridUnitType.Star) },
		};
		var rows = new RowDefinitionCollection();
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		rows.Add(new() { Height = new(1, GridUnitType.Star) });
		mainGrid.ColumnDefinitions = cols;
		mainGrid.RowDefinitions = rows;

		//Add the numbers 1 till 9
		var currRow = 0;
		var currCol = 0;
		// Walking the loop: 1 goes to (0,0) and 3 to (2,0), then the column wraps and 4 starts row
		// 1; 9 ends at (2,2). The parameter is a char because KeyCommand takes one.
		for (int i = 1; i <= 9; i++)
		{
			var button = new Button
			{
				Text = i.ToString(),
				Command = KeyCommand,
				CommandParameter = i.ToString()[0],
			};

			mainGrid.Add(button, currCol, currRow);

			currCol += 1;
			if (currCol == 3)
			{
				currCol = 0;
				currRow += 1;
			}
		}

		var t9Switch = new Button
		{
			Command = SwitchToKeyboardCommand,
		};
		t9Switch.SetBinding(Button.TextProperty, "TextKeyboardText");
		t9Switch.IsVisible = AllowUserSwitchView;

		var lastRow = new Grid();
		mainGrid.Add(lastRow, 0, 3);

		// The backspace button is added only when switching is disallowed. When switching is
		// allowed, the text-keyboard button goes into the bottom-left cell instead.
		if (ShowBackspace)
		{
			var backspaceBtn = new Button
			{
				ImageSource = new FontImageSource()
				{
					Glyph = "\uF053",
					FontFamily = "FontAwesome"
				},
				Command = BackspaceCommand
			};
			if (!AllowUserSwitchView)
			{
				lastRow.Add(backspaceBtn, 0, 0);
			}
		}

		if (AllowUserSwitchView)
		{
			lastRow.Add(t9Switch, 0, 1);
		}

		var button0 = new Button
		{
			Text = '0'.ToString(),
			Command = KeyCommand,
			CommandParameter = '0',
		};
		mainGrid.Add(button0, 1, 3);

		// The separator follows the current UI culture's currency format, and only its first
		// character is sent. Key rejects a separator that directly follows another one: after "3."
		// a second press is ignored, but "3.5" followed by another "." is accepted.
		var separator = new Button
		{
			Text = CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator,
			Command = KeyCommand,
			CommandParameter = CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator[0]
		};
		mainGrid.Add(separator, 2, 3);

		mainGrid.BindingContext = this;
		numericView = mainGrid;
	}
}

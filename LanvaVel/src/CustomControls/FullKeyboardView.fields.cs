namespace LanvaVel.CustomControls;

partial class FullKeyboardView
{
	/// <summary>
	/// Quick access to the buttons in the keyboard control. Used to change the text without generating the control again
	/// </summary>
	List<Button> QuertyButtons;
	/// <summary>
	/// Used for checks inside of the key input to determine if a new key should be added onto the previous.
	/// </summary>
	DateTime lastKeyCommand = new();
	/// <summary>
	/// Used to determine which character of a T9 letter set shall be appended. Used for checks inside of the key input to determine if a new key should be 
	/// added onto the previous
	/// </summary>
	int t9CharIndex;
	/// <summary>
	/// The letter set of the last pressed T9 key. Used for checks inside of the key input to determine if a new key should be 
	/// added onto the previous
	/// </summary>
	string lastT9Command;
}

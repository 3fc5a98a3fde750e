/*
 * Contract for showing a touch keyboard of a given input scope, and for hiding it.
 */
namespace FenteTia.Common.Services
{
    public interface IInputManager
    {
        void ShowTouchKeyboard(InputScopeTypes type, bool animate);
        void HideKeyboard();
    }

    public enum InputScopeTypes
    { Default, Keyboard, Numeric }
}

namespace LanvaVel.CustomControls;

partial class FullKeyboardView: ContentView
{
   
}

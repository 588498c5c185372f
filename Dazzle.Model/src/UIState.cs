/*
 * UI mode with explicit values 0 to 5; the default 0 is Idle.
 */
namespace Dazzle.Model {
    public enum UIState {
        Idle = 0,
        Picker_PreSplash = 1,
        Picker_PostSplash = 2, 
        Bubble = 3,
        Dialogs = 4, 
        SelfServiceOFF = 5
    }
}

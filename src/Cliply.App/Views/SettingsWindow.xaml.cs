/*
 * Code-behind for the settings window: it binds the view model, closes when the view model asks,
 * styles the title bar and loads settings once the window has loaded. While the hotkey box has
 * keyboard focus, global hotkeys are suspended so pressing a combination records it rather than
 * triggering it. They resume when the box loses focus or the window closes.
 */
using System.Windows;
using System.Windows.Input;
using Cliply.App.Interop;
using Cliply.App.Services;
using Cliply.App.ViewModels;

namespace Cliply.App.Views;

public partial class SettingsWindow : Window
{
    private readonly SettingsViewModel _viewModel;
    private readonly HotkeyManager _hotkeys;

    public SettingsWindow(SettingsViewModel viewModel, HotkeyManager hotkeys, ThemeService theme)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;
        _hotkeys = hotkeys;
        _viewModel.CloseRequested += Close;
        SourceInitialized += (_, _) => theme.ApplyTitleBar(this);
        Loaded += async (_, _) => await _viewModel.LoadAsync();
        // Resuming on close as well means the hotkeys are not left suspended by this window.
        Closed += (_, _) => _hotkeys.Resume();
    }

    private void HotkeyBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Alt+key arrives as SystemKey; everything else as Key.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;

        // Let Tab and Shift+Tab pass so keyboard users can still leave the field.
        if (key == Key.Tab && Keyboard.Modifiers is ModifierKeys.None or ModifierKeys.Shift)
            return;

        // Marking the key handled stops it being typed into the box as text. Every key except
        // plain or Shift Tab, including a bare modifier, is sent to RecordHotkey along with the
        // modifiers currently held.
        e.Handled = true;
        _viewModel.RecordHotkey(Keyboard.Modifiers, key);
    }

    private void HotkeyBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => _hotkeys.Suspend();

    private void HotkeyBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => _hotkeys.Resume();
}

/*
 * Wraps WPF message boxes and Win32 file dialogs behind an interface, so view models can ask
 * questions and pick files without touching UI types. Every message box carries the same caption,
 * and the two file-picking methods return null unless the user confirms.
 */
using System.Windows;
using Microsoft.Win32;

namespace Cliply.App.Services;

/// <summary>뷰모델이 쓰는 메시지 상자와 파일 선택 대화 상자.</summary>
public interface IDialogService
{
    /// <summary>저장할지 묻는다. 예 = true, 아니요 = false, 취소 = null.</summary>
    bool? AskSaveChanges(string message);

    /// <summary>예/아니요 확인. 예이면 true.</summary>
    bool Confirm(string message);

    void ShowError(string message);

    void ShowInfo(string message);

    /// <summary>저장할 파일 경로. 취소하면 null.</summary>
    string? PickSaveFile(string filter, string fileName);

    /// <summary>열 파일 경로. 취소하면 null.</summary>
    string? PickOpenFile(string filter);
}

/// <summary><see cref="IDialogService"/>의 WPF 구현.</summary>
public sealed class DialogService : IDialogService
{
    /// <summary>
    /// Title shared by all four message-box methods.
    /// </summary>
    private const string Caption = "Cliply";

    /// <summary>
    /// Yes maps to true and No to false; any other result, such as Cancel, falls to the discard arm
    /// and gives null.
    /// </summary>
    public bool? AskSaveChanges(string message) =>
        MessageBox.Show(message, Caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) switch
        {
            MessageBoxResult.Yes => true,
            MessageBoxResult.No => false,
            _ => null
        };

    /// <summary>
    /// Any result other than Yes counts as a refusal.
    /// </summary>
    public bool Confirm(string message) =>
        MessageBox.Show(message, Caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public void ShowError(string message) =>
        MessageBox.Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);

    public void ShowInfo(string message) =>
        MessageBox.Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Information);

    public string? PickSaveFile(string filter, string fileName)
    {
        var dialog = new SaveFileDialog { Filter = filter, FileName = fileName };
        // ShowDialog returns bool?, so comparing with true treats both false and null as a cancel.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? PickOpenFile(string filter)
    {
        var dialog = new OpenFileDialog { Filter = filter };
        // Multiselect stays at its default, so only the single chosen path comes back.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}

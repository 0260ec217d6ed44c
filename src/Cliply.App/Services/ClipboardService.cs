using System.Runtime.InteropServices;
using System.Windows;
using Cliply.Core.Abstractions;

namespace Cliply.App.Services;

/// <summary>
/// WPF 클립보드. 다른 프로그램이 클립보드를 잡고 있으면 잠시 뒤 몇 번 더 시도합니다.
/// </summary>
public sealed class ClipboardService : IClipboardService
{
    private const int Attempts = 5;
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

    public async Task<bool> SetTextAsync(string text, CancellationToken cancellationToken = default)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (ExternalException) when (attempt < Attempts)
            {
                await Task.Delay(RetryDelay, cancellationToken);
            }
            catch (ExternalException)
            {
                return false;
            }
        }
    }

    public string? GetText()
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText() : null;
            }
            catch (ExternalException) when (attempt < Attempts)
            {
                Thread.Sleep(RetryDelay);
            }
            catch (ExternalException)
            {
                return null;
            }
        }
    }
}

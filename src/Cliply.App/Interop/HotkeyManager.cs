/*
 * Owns one system-wide hotkey registered against a hidden message-only window, and raises Pressed
 * when that window receives WM_HOTKEY for it. Register swaps the combination, Suspend and Resume
 * release and re-take it while keeping Current, and Dispose releases it and tears down the window.
 * _registered tracks whether the OS currently holds the registration.
 */
using System.Windows.Interop;
using Microsoft.Extensions.Logging;

namespace Cliply.App.Interop;

/// <summary>
/// 전역 단축키 하나를 관리합니다. 설정에서 바뀔 때 옛 조합을 풀고 새 조합을 잡습니다.
/// WM_HOTKEY를 받기 위해 메시지 전용 창을 씁니다.
/// </summary>
public sealed class HotkeyManager : IDisposable
{
    private const int HotkeyId = 0x0C11;
    private const uint ModNoRepeat = 0x4000;
    private const int WmHotkey = 0x0312;

    private readonly ILogger<HotkeyManager> _logger;
    private HwndSource? _source;
    private bool _registered;

    public HotkeyManager(ILogger<HotkeyManager> logger)
    {
        _logger = logger;
    }

    public event Action? Pressed;

    public HotkeyGesture? Current { get; private set; }

    /// <summary>이미 다른 프로그램이 잡고 있으면 실패하며 false를 돌려줍니다.</summary>
    public bool Register(HotkeyGesture gesture)
    {
        if (!gesture.IsValid)
        {
            return false;
        }

        // The message window must exist before TryRegister runs, because TryRegister reads its
        // handle.
        EnsureSource();
        var previous = Current;
        // Releases the old combination first, since the old and new combinations use the same id.
        UnregisterCore();

        if (TryRegister(gesture))
        {
            Current = gesture;
            _logger.LogInformation("전역 단축키 등록: {Gesture}", gesture);
            return true;
        }

        _logger.LogWarning("전역 단축키 등록 실패 (다른 프로그램이 사용 중일 수 있음): {Gesture}", gesture);

        // On failure the previous gesture is taken back so a working hotkey remains. Current is
        // left at the previous value whether or not that restore succeeds.
        if (previous is { } restore && TryRegister(restore))
        {
            Current = restore;
        }

        return false;
    }

    /// <summary>등록을 잠시 풉니다. <see cref="Resume"/>으로 다시 잡습니다.</summary>
    public void Suspend()
    {
        UnregisterCore();
    }

    public void Resume()
    {
        // Does nothing before the first successful Register, or while the hotkey is already
        // registered.
        if (Current is { } gesture && !_registered)
        {
            TryRegister(gesture);
        }
    }

    public void Dispose()
    {
        UnregisterCore();
        _source?.RemoveHook(WndProc);
        _source?.Dispose();
        _source = null;
    }

    private bool TryRegister(HotkeyGesture gesture)
    {
        // ModNoRepeat is always added, so holding the keys raises Pressed once rather than on
        // every auto-repeat.
        _registered = NativeMethods.RegisterHotKey(
            _source!.Handle,
            HotkeyId,
            gesture.NativeModifiers | ModNoRepeat,
            gesture.VirtualKey);
        return _registered;
    }

    private void UnregisterCore()
    {
        if (_registered && _source is not null)
        {
            NativeMethods.UnregisterHotKey(_source.Handle, HotkeyId);
            _registered = false;
        }
    }

    private void EnsureSource()
    {
        if (_source is not null)
        {
            return;
        }

        // Parenting to HWND_MESSAGE makes a message-only window, which is never shown but still
        // receives WM_HOTKEY.
        _source = new HwndSource(new HwndSourceParameters("CliplyHotkeySink")
        {
            ParentWindow = NativeMethods.HWND_MESSAGE,
            WindowStyle = 0
        });
        _source.AddHook(WndProc);
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WmHotkey && wParam.ToInt32() == HotkeyId)
        {
            handled = true;
            Pressed?.Invoke();
        }

        return nint.Zero;
    }
}

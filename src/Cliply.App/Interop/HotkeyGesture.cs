/*
 * Holds a global hotkey as modifier flags plus one key and converts between three forms: the text
 * kept in settings, the WPF enums and the native values RegisterHotKey takes. TryParse and
 * ToString round-trip: ToString writes the modifiers in the fixed order Ctrl, Shift, Alt, Win,
 * followed by the key's enum name, and TryParse accepts all of these again. ParseOrDefault falls
 * back to Ctrl+Shift+Space when the text is unusable.
 */
using System.Windows.Input;

namespace Cliply.App.Interop;

/// <summary>
/// 전역 단축키 조합의 값 표현입니다. "Ctrl+Shift+Space" 형태를 설정 파일에 저장하고 다시 읽습니다.
/// 수식키만 눌린 상태(Key가 실제 키가 아닌 것)는 유효하지 않은 조합으로 봅니다.
/// </summary>
public readonly record struct HotkeyGesture(ModifierKeys Modifiers, Key Key)
{
    /// <summary>RegisterHotKey의 MOD_* 값과 같습니다.</summary>
    private const uint AltBit = 0x0001;
    private const uint ControlBit = 0x0002;
    private const uint ShiftBit = 0x0004;
    private const uint WindowsBit = 0x0008;

    public static HotkeyGesture Default { get; } = new(ModifierKeys.Control | ModifierKeys.Shift, Key.Space);

    /// <summary>수식키만 있는 조합이 아닌지 확인합니다.</summary>
    public bool IsValid => Modifiers != ModifierKeys.None && Key != Key.None && !IsModifierKey(Key);

    public static bool TryParse(string text, out HotkeyGesture gesture)
    {
        gesture = default;

        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var modifiers = ModifierKeys.None;
        Key? key = null;

        // Splits on '+', trimming each piece and dropping empty ones, so " ctrl + shift+ space "
        // yields ctrl, shift, space. Modifier tokens are case-insensitive, and repeating one is
        // harmless.
        foreach (var token in text.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            switch (token.ToLowerInvariant())
            {
                case "ctrl" or "control":
                    modifiers |= ModifierKeys.Control;
                    break;
                case "shift":
                    modifiers |= ModifierKeys.Shift;
                    break;
                case "alt":
                    modifiers |= ModifierKeys.Alt;
                    break;
                case "win" or "windows":
                    modifiers |= ModifierKeys.Windows;
                    break;
                default:
                    // Any other token must be the one and only key name. A second key, as in
                    // "Ctrl+A+B", or an unknown name rejects the whole text.
                    if (key is not null || !Enum.TryParse<Key>(token, ignoreCase: true, out var parsed))
                    {
                        return false;
                    }

                    key = parsed;
                    break;
            }
        }

        // A text with no key token gets Key.None, which IsValid rejects. IsValid also rejects
        // "Space" alone, which has no modifier, and "Ctrl+LeftShift", which uses a modifier as the
        // key.
        gesture = new HotkeyGesture(modifiers, key ?? Key.None);
        return gesture.IsValid;
    }

    public static HotkeyGesture ParseOrDefault(string text) => TryParse(text, out var gesture) ? gesture : Default;

    public override string ToString()
    {
        var parts = new List<string>();
        if (Modifiers.HasFlag(ModifierKeys.Control))
        {
            parts.Add("Ctrl");
        }

        if (Modifiers.HasFlag(ModifierKeys.Shift))
        {
            parts.Add("Shift");
        }

        if (Modifiers.HasFlag(ModifierKeys.Alt))
        {
            parts.Add("Alt");
        }

        if (Modifiers.HasFlag(ModifierKeys.Windows))
        {
            parts.Add("Win");
        }

        parts.Add(Key.ToString());
        return string.Join('+', parts);
    }

    /// <summary>RegisterHotKey가 요구하는 값으로 바꾼 수식키 비트입니다.</summary>
    public uint NativeModifiers
    {
        get
        {
            uint value = 0;
            // Example: Ctrl+Shift gives 0x0002 | 0x0004 = 0x0006.
            if (Modifiers.HasFlag(ModifierKeys.Control)) value |= ControlBit;
            if (Modifiers.HasFlag(ModifierKeys.Shift)) value |= ShiftBit;
            if (Modifiers.HasFlag(ModifierKeys.Alt)) value |= AltBit;
            if (Modifiers.HasFlag(ModifierKeys.Windows)) value |= WindowsBit;
            return value;
        }
    }

    /// <summary>
    /// Maps the WPF Key to its Win32 virtual-key code for RegisterHotKey.
    /// </summary>
    public uint VirtualKey => (uint)KeyInterop.VirtualKeyFromKey(Key);

    /// <summary>
    /// Key.System is included because WPF reports Alt-combined keystrokes with that value.
    /// </summary>
    public static bool IsModifierKey(Key key) =>
        key is Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift
            or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin or Key.System;
}

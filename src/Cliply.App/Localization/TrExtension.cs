/*
 * Lets XAML bind text to localized strings that update live. Each Tr markup creates a one-way
 * binding to the indexer of one shared LocalizationSource, which looks the key up through
 * Localizer. Whenever the language changes, it tells WPF that every indexer value is stale.
 */
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;
using Cliply.Core.Localization;

namespace Cliply.App.Localization;

/// <summary>
/// <c>{loc:Tr Key=Common.Save}</c> 형태의 XAML 마크업 확장 — 언어가 바뀌면 바인딩된 문자열이 갱신됩니다.
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public sealed class TrExtension : MarkupExtension
{
    public TrExtension()
    {
    }

    public TrExtension(string key)
    {
        Key = key;
    }

    [ConstructorArgument("key")]
    public string Key { get; set; } = string.Empty;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The path "[Common.Save]" binds to this["Common.Save"]. Calling the binding's own
        // ProvideValue returns the binding expression that WPF installs on the target.
        return new Binding($"[{Key}]") { Source = LocalizationSource.Instance, Mode = BindingMode.OneWay }
            .ProvideValue(serviceProvider);
    }
}

/// <summary><see cref="Localizer.LanguageChanged"/>를 받으면 인덱서("Item[]")에 묶인 모든 바인딩을 다시 읽게 알립니다.</summary>
public sealed class LocalizationSource : INotifyPropertyChanged
{
    public static LocalizationSource Instance { get; } = new();

    private LocalizationSource()
    {
        Localizer.LanguageChanged += () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string this[string key] => Localizer.T(key);
}

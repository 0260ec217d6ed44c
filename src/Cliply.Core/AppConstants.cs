namespace Cliply.Core;

/// <summary>앱 데이터 경로. 모두 사용자 로컬 앱 데이터 폴더 아래 Cliply 폴더에 둔다.</summary>
public static class AppConstants
{
    public static string DataDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cliply");

    public static string DatabasePath => Path.Combine(DataDirectory, "cliply.db");

    public static string BackupDirectory => Path.Combine(DataDirectory, "backups");

    public static string LogDirectory => Path.Combine(DataDirectory, "logs");

    public static string SettingsPath => Path.Combine(DataDirectory, "settings.json");
}

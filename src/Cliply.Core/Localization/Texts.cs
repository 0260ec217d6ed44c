namespace Cliply.Core.Localization;

/// <summary>UI text strings. Every entry has a Korean and an English value.</summary>
public static class Texts
{
    /// <summary>The string table, keyed by a short dotted name.</summary>
    public static IReadOnlyDictionary<string, (string Korean, string English)> Table { get; } =
        new Dictionary<string, (string Korean, string English)>(StringComparer.Ordinal)
        {
            // Common buttons and words.
            ["Common.Copy"] = ("복사", "Copy"),
            ["Common.Cancel"] = ("취소", "Cancel"),
            ["Common.Save"] = ("저장", "Save"),
            ["Common.ClipboardBusy"] = ("클립보드를 다른 프로그램이 사용 중이라 복사하지 못했습니다.", "Couldn't copy because another program is using the clipboard."),
            ["Common.CopyFailed"] = ("복사하지 못했습니다: {0}", "Couldn't copy: {0}"),

            // Tray menu.
            ["Tray.QuickSearch"] = ("빠른 검색 열기(_Q)", "_Quick search"),
            ["Tray.Manager"] = ("스니펫 관리(_M)", "_Manage snippets"),
            ["Tray.Settings"] = ("설정(_S)", "_Settings"),
            ["Tray.Exit"] = ("종료(_X)", "E_xit"),

            // Application messages.
            ["App.DatabaseFailed"] = ("데이터베이스를 준비하지 못했습니다.\n\n{0}\n\n{1}", "Couldn't prepare the database.\n\n{0}\n\n{1}"),
            ["App.HotkeyFailed"] = ("단축키 {0}를 등록하지 못했습니다. 이미 다른 프로그램이 사용 중인 단축키입니다. 설정에서 바꿔 주세요.", "Couldn't register the shortcut {0} because another program is already using it. Please change it in Settings."),
            ["App.UnexpectedError"] = ("예기치 않은 오류가 발생했습니다. 계속 사용할 수 있지만 문제가 반복되면 로그 파일을 확인해 주세요.\n\n{0}\n\n로그: {1}", "An unexpected error occurred. You can keep using Cliply, but if it happens again please check the log file.\n\n{0}\n\nLog: {1}"),
            ["App.WindowFailed"] = ("창을 열지 못했습니다.\n{0}", "Couldn't open the window.\n{0}"),

            // Manager window.
            ["Manager.Title"] = ("Cliply — 스니펫 관리", "Cliply — Snippets"),
            ["Manager.SearchPlaceholder"] = ("검색  (#태그  @언어  \"구문\")", "Search  (#tag  @language  \"phrase\")"),
            ["Manager.New"] = ("새로 만들기", "New"),
            ["Manager.NewTip"] = ("새로 만들기 (Ctrl+N)", "New snippet (Ctrl+N)"),
            ["Manager.Import"] = ("가져오기", "Import"),
            ["Manager.ImportTip"] = ("JSON 파일에서 가져오기 (가져오기 전에 DB를 자동 백업)", "Import from a JSON file (the database is backed up first)"),
            ["Manager.Export"] = ("내보내기", "Export"),
            ["Manager.ExportTip"] = ("JSON 파일로 내보내기", "Export to a JSON file"),
            ["Manager.CountSuffix"] = ("개", " snippets"),
            ["Manager.PinnedTip"] = ("고정됨", "Pinned"),
            ["Manager.UseCountTip"] = ("사용 횟수", "Times used"),
            ["Manager.UseCount"] = ("{0}회", "{0}×"),
            ["Manager.CopyTip"] = ("목록에서 선택한 스니펫 복사 (목록에서 Ctrl+C)", "Copy the selected snippet (Ctrl+C in the list)"),
            ["Manager.Pin"] = ("고정", "Pin"),
            ["Manager.Unpin"] = ("고정 해제", "Unpin"),
            ["Manager.PinTip"] = ("목록 위에 고정 (Ctrl+P)", "Pin to the top (Ctrl+P)"),
            ["Manager.Delete"] = ("삭제", "Delete"),
            ["Manager.DeleteTip"] = ("삭제 (목록에서 Del)", "Delete (Del in the list)"),
            ["Manager.SaveTip"] = ("저장 (Ctrl+S)", "Save (Ctrl+S)"),
            ["Manager.FieldTitle"] = ("제목", "Title"),
            ["Manager.FieldLanguage"] = ("언어", "Language"),
            ["Manager.FieldTags"] = ("태그 (Enter 또는 쉼표로 추가)", "Tags (press Enter or comma to add)"),
            ["Manager.RemoveTagTip"] = ("태그 빼기", "Remove tag"),
            ["Manager.FieldBody"] = ("본문", "Command"),
            ["Manager.FieldDescription"] = ("설명 (선택)", "Description (optional)"),
            ["Manager.HeaderEdit"] = ("스니펫 편집", "Edit snippet"),
            ["Manager.HeaderNew"] = ("새 스니펫", "New snippet"),
            ["Manager.AskSave"] = ("저장하지 않은 변경 내용이 있습니다. 저장할까요?", "You have unsaved changes. Save them?"),
            ["Manager.ConfirmDelete"] = ("'{0}' 스니펫을 삭제할까요?", "Delete the snippet '{0}'?"),
            ["Manager.Deleted"] = ("삭제했습니다.", "Deleted."),
            ["Manager.DeleteFailed"] = ("삭제하지 못했습니다.\n{0}", "Couldn't delete.\n{0}"),
            ["Manager.Copied"] = ("'{0}'을(를) 복사했습니다.", "Copied '{0}'."),
            ["Manager.Pinned"] = ("목록 위에 고정했습니다.", "Pinned to the top."),
            ["Manager.Unpinned"] = ("고정을 해제했습니다.", "Unpinned."),
            ["Manager.Saved"] = ("저장했습니다.", "Saved."),
            ["Manager.SaveFailed"] = ("저장하지 못했습니다.\n{0}", "Couldn't save.\n{0}"),
            ["Manager.LoadFailed"] = ("목록을 불러오지 못했습니다.", "Couldn't load the list."),
            ["Manager.JsonFilter"] = ("JSON 파일 (*.json)|*.json|모든 파일 (*.*)|*.*", "JSON files (*.json)|*.json|All files (*.*)|*.*"),
            ["Manager.Exported"] = ("스니펫 {0}개, 전역 변수 {1}개를 내보냈습니다.\n\n{2}", "Exported {0} snippets and {1} global variables.\n\n{2}"),
            ["Manager.ExportFailed"] = ("내보내지 못했습니다.\n{0}", "Couldn't export.\n{0}"),
            ["Manager.Imported"] = ("가져오기를 마쳤습니다.\n\n추가 {0}건 / 갱신 {1}건 / 건너뜀 {2}건\n전역 변수 {3}개 반영\n\n가져오기 전 백업: {4}", "Import finished.\n\nAdded {0} / Updated {1} / Skipped {2}\nGlobal variables imported: {3}\n\nBackup taken before import: {4}"),
            ["Manager.BodyHelp"] = ("변수: {{이름}} · {{이름:기본값}}     자동: {{$date}} · {{$clipboard}} · {{$env:PATH}} · {{$전역변수}}", "Variables: {{name}} · {{name:default}}     Auto: {{$date}} · {{$clipboard}} · {{$env:PATH}} · {{$global}}"),
            ["Manager.ImportFailed"] = ("가져오지 못했습니다.\n{0}", "Couldn't import.\n{0}"),
            ["Manager.InfoCreated"] = ("만든 날 {0}", "Created {0}"),
            ["Manager.InfoUpdated"] = ("수정 {0}", "Modified {0}"),
            ["Manager.InfoUsed"] = ("사용 {0}회", "Used {0}×"),
            ["Manager.InfoNeverUsed"] = ("사용 기록 없음", "Never used"),
            ["Manager.InfoLastUsed"] = ("최근 사용 {0}", "Last used {0}"),

            // Quick search window.
            ["Quick.Title"] = ("Cliply 빠른 검색", "Cliply Quick Search"),
            ["Quick.Placeholder"] = ("스니펫 검색 — #태그  @언어  \"구문\"", "Search snippets — #tag  @language  \"phrase\""),
            ["Quick.NoResults"] = ("일치하는 스니펫이 없습니다.  Ctrl+N 으로 새로 만들 수 있습니다.", "No matching snippets.  Press Ctrl+N to create one."),
            ["Quick.KeyHelp"] = ("Enter 복사   ↑↓ 이동   Esc 닫기   Ctrl+E 편집   Ctrl+N 새로 만들기   Ctrl+P 고정", "Enter copy   ↑↓ move   Esc close   Ctrl+E edit   Ctrl+N new   Ctrl+P pin"),
            ["Quick.Copied"] = ("복사됨", "Copied"),
            ["Quick.SearchFailed"] = ("검색 중 오류가 발생했습니다.", "Something went wrong while searching."),

            // Variable input window.
            ["Variable.Title"] = ("Cliply 변수 입력", "Cliply Variables"),
            ["Variable.KeyHelp"] = ("Enter 다음 칸 (마지막 칸에서 복사)   Ctrl+Enter 바로 복사   Esc 취소", "Enter next field (copies on the last)   Ctrl+Enter copy now   Esc cancel"),
            ["Variable.Default"] = ("기본값: {0}", "Default: {0}"),

            // Settings window.
            ["Settings.Title"] = ("Cliply — 설정", "Cliply — Settings"),
            ["Settings.Hotkey"] = ("빠른 검색 단축키", "Quick search shortcut"),
            ["Settings.HotkeyTip"] = ("이 칸을 누른 뒤 원하는 키 조합을 누르세요", "Click here, then press the key combination you want"),
            ["Settings.HotkeyDefault"] = ("기본값", "Default"),
            ["Settings.HotkeyHelp"] = ("칸을 누른 뒤 새 키 조합을 누르세요. (예: Ctrl+Shift+Space, Alt+Q)", "Click the box and press a new key combination (e.g. Ctrl+Shift+Space, Alt+Q)."),
            ["Settings.HotkeyNeedKey"] = ("수정 키와 함께 다른 키를 누르세요.", "Press another key together with the modifier."),
            ["Settings.HotkeyNeedModifier"] = ("Ctrl, Alt, Shift, Win 중 하나 이상과 함께 누르세요.", "Use at least one of Ctrl, Alt, Shift or Win."),
            ["Settings.HotkeyInUse"] = ("이미 다른 프로그램이 사용 중인 단축키입니다.", "Another program is already using this shortcut."),
            ["Settings.Behavior"] = ("동작", "Behavior"),
            ["Settings.RunAtStartup"] = ("Windows 시작 시 자동 실행", "Start with Windows"),
            ["Settings.ShowCopied"] = ("복사 후 \"복사됨\" 표시", "Show \"Copied\" after copying"),
            ["Settings.Theme"] = ("테마", "Theme"),
            ["Settings.ThemeSystem"] = ("시스템 설정 따름", "Use system setting"),
            ["Settings.ThemeLight"] = ("라이트", "Light"),
            ["Settings.ThemeDark"] = ("다크", "Dark"),
            ["Settings.BodyFont"] = ("본문 글꼴", "Command font"),
            ["Settings.FontHelp"] = ("D2Coding 글꼴을 설치하면 본문 글꼴로 고를 수 있습니다.", "Install the D2Coding font to choose it here."),
            ["Settings.Language"] = ("언어 (Language)", "Language (언어)"),
            ["Settings.LanguageSystem"] = ("Windows 언어 따름", "Use Windows language"),
            ["Settings.GlobalVariables"] = ("전역 변수", "Global variables"),
            ["Settings.GlobalVariablesHelp"] = ("본문에 {{$이름}} 으로 쓰면 복사할 때 이 값이 들어갑니다. 내보내기 파일에 함께 저장되니 비밀번호는 넣지 마세요.", "Write {{$name}} in a command to insert the value when copying. Global variables are saved in export files, so don't store passwords."),
            ["Settings.BuiltInHelp"] = ("기본 제공: {{$date}} {{$time}} {{$datetime}} {{$timestamp}} {{$clipboard}} {{$user}} {{$computer}} {{$guid}} {{$env:이름}}", "Built in: {{$date}} {{$time}} {{$datetime}} {{$timestamp}} {{$clipboard}} {{$user}} {{$computer}} {{$guid}} {{$env:NAME}}"),
            ["Settings.VariableName"] = ("이름", "Name"),
            ["Settings.VariableValue"] = ("값", "Value"),
            ["Settings.AddVariable"] = ("변수 추가", "Add variable"),
            ["Settings.RemoveVariableTip"] = ("이 변수 지우기", "Remove this variable"),
            ["Settings.VariablesSaveFailed"] = ("전역 변수를 저장하지 못했습니다: {0}", "Couldn't save the global variables: {0}"),
            ["Settings.StartupFailed"] = ("자동 실행 설정을 바꾸지 못했습니다.", "Couldn't change the start-with-Windows setting."),
            ["Settings.SaveFailed"] = ("설정을 저장하지 못했습니다: {0}", "Couldn't save the settings: {0}"),

            // Validation messages.
            ["Validation.TitleRequired"] = ("제목을 입력하세요.", "Please enter a title."),
            ["Validation.TitleTooLong"] = ("제목은 {0}자 이하로 입력하세요.", "The title must be {0} characters or fewer."),
            ["Validation.BodyRequired"] = ("본문을 입력하세요.", "Please enter the command."),
            ["Validation.VariableNameInvalid"] = ("'{0}'은(는) 변수 이름으로 쓸 수 없습니다. 한글·영문·숫자·_·- 만 쓸 수 있습니다.", "'{0}' can't be used as a variable name. Use letters, digits, _ and - only."),
            ["Validation.VariableNameReserved"] = ("'{0}'은(는) 기본 제공 변수 이름이라 쓸 수 없습니다.", "'{0}' is a built-in variable name."),
            ["Validation.VariableNameDuplicate"] = ("변수 이름 '{0}'이(가) 두 번 들어 있습니다.", "The variable name '{0}' appears twice."),

            // Import/export file messages.
            ["Import.InvalidJson"] = ("JSON 형식이 올바르지 않습니다.", "The file is not valid JSON."),
            ["Import.NotCliply"] = ("Cliply에서 내보낸 파일이 아닙니다.", "This file was not exported from Cliply."),
            ["Import.UnsupportedVersion"] = ("지원하지 않는 파일 버전입니다 (version {0}).", "Unsupported file version (version {0}).")
        };
}

namespace Cliply.App.Services;

/// <summary>
/// 사용자당 한 인스턴스만 실행되게 합니다. 두 번째 실행은 이름 있는 이벤트로 첫 인스턴스에 알리고 끝납니다.
/// </summary>
public sealed class SingleInstanceGuard : IDisposable
{
    private readonly Mutex _mutex;
    private readonly EventWaitHandle _signal;
    private RegisteredWaitHandle? _registration;

    public SingleInstanceGuard()
    {
        // Local\ 이름은 로그인 세션마다 따로이고, 사용자 이름을 붙여 사용자마다 구분합니다.
        var name = $@"Local\Cliply-{Environment.UserDomainName}-{Environment.UserName}";
        _mutex = new Mutex(initiallyOwned: true, name + "-Instance", out var createdNew);
        IsFirstInstance = createdNew;
        _signal = new EventWaitHandle(false, EventResetMode.AutoReset, name + "-Show");
    }

    public bool IsFirstInstance { get; }

    /// <summary>이미 실행 중인 첫 인스턴스에 신호를 보냅니다.</summary>
    public void SignalFirstInstance() => _signal.Set();

    /// <summary>다른 인스턴스가 신호를 보낼 때마다 <paramref name="onSignal"/>을 스레드 풀에서 부릅니다.</summary>
    public void ListenForSignals(Action onSignal) =>
        _registration = ThreadPool.RegisterWaitForSingleObject(
            _signal, (_, _) => onSignal(), null, Timeout.Infinite, executeOnlyOnce: false);

    public void Dispose()
    {
        _registration?.Unregister(null);
        if (IsFirstInstance)
        {
            _mutex.ReleaseMutex();
        }

        _mutex.Dispose();
        _signal.Dispose();
    }
}

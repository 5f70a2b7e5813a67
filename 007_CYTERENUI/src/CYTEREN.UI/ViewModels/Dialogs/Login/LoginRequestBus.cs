/*
 * Passes login requests from any publisher to every current subscriber through one shared subject:
 * Publish pushes a request and Requests delivers it.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.UI.ViewModels.Dialogs.Login;

public sealed record LoginRequest(bool AutoLogin);

public sealed class LoginRequestBus : ILoginRequestBus, IDisposable
{
    /// <summary>
    /// Synchronize serializes OnNext calls from concurrent publishers.
    /// </summary>
    private readonly ISubject<LoginRequest> _subject =
        Subject.Synchronize(new Subject<LoginRequest>());
    /// <summary>
    /// AsObservable stops subscribers from casting back and publishing.
    /// </summary>
    public IObservable<LoginRequest> Requests => _subject.AsObservable();
    public void Publish(LoginRequest request) => _subject.OnNext(request);
    public void Dispose() => (_subject as IDisposable)?.Dispose();
}

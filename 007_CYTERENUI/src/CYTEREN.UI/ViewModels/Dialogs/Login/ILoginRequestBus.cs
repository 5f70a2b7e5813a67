/*
 * Contract that pairs Publish, for sending login requests, with the Requests observable, for
 * receiving them.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace CYTEREN.UI.ViewModels.Dialogs.Login;

public interface ILoginRequestBus
{
    IObservable<LoginRequest> Requests { get; }
    void Publish(LoginRequest request);
}

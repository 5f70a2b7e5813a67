/*
 * Represents one user as a row in the VIP editing lists. It holds the user's id, a name joined
 * from first and last name, and a reactive Position. CommandAddVip can execute only when the row
 * was built with isVip false, and it then calls the callback it was given.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.UI.Models;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace CYTEREN.UI.ViewModels.Dialogs.EditVips;

public class ManageVipViewModel : DisposableReactiveObject
{
    private bool _disposed;
    private readonly Action _addVip;

    [Reactive]
    public int Position { get; set; }

    public string UserId { get; }

    public string Name { get; }

    public ReactiveCommand<Unit, Unit> CommandAddVip { get; }

    public ManageVipViewModel(OneHubUser user, bool isVip, Action addVip = null, int position = -1)
    {
        // This runs for every row that is built, so rebuilding a list records the metric once per
        // row.
        Tracking.TrackMetrics("EditSettings", "ManageVips");
        UserId = user.Id;
        Name = user.FirstName + " " + user.LastName;
        // The default of -1 is used for rows that are not in the ordered VIP list.
        Position = position;
        _addVip = addVip;

        // Observable.Return gives a fixed can-execute value, so a row built as a VIP keeps its
        // button disabled for its whole lifetime.
        CommandAddVip = ReactiveCommand
        .Create(AddVip, Observable.Return(!isVip));
    }

    private void AddVip()
    {
        _addVip?.Invoke();
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandAddVip?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}

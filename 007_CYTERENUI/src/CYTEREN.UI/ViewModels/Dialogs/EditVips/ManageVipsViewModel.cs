/*
 * Dialog that edits an ordered VIP list. After users load, stored VIP ids that match a loaded user
 * go into _vipAccounts, and the ids that match no user are kept aside. Two pipelines read the same
 * user list: one shows non-VIP users filtered by the search term, and the other shows VIP rows
 * sorted by Position, whose count drives VipSelectionCount and IsLimitReached. Adding, removing
 * and moving rows change _vipAccounts or Position. Submit writes the ids back to the service in
 * Position order.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.User;
using CYTEREN.Domain.Services.User.Models;
using CYTEREN.Domain.Services.Vip;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.EditVips;

public class ManageVipsViewModel : ValidateDialogViewModel
{
    private readonly IVipService _vipService;
    private bool _disposed;

    private readonly IDisposable _editVipAccountsSubscribe;
    private readonly IDisposable _selectedVipsSubscribe;
    private readonly IDisposable _isLimitReachedSubscribe;

    private readonly SourceList<string> _vipAccounts;

    private readonly ReadOnlyObservableCollection<ManageVipViewModel> _users;
    private readonly ReadOnlyObservableCollection<ManageVipViewModel> _selectedVips;

    /// <summary>
    /// In this class the limit is used only to set IsLimitReached.
    /// </summary>
    public readonly int VipMaxSelectionCount = 20;

    /// <summary>
    /// Stays null until users have loaded, which is what IsInitialized checks. The query is
    /// deferred, so it reads _vipService.Vips again each time it is enumerated.
    /// </summary>
    private IEnumerable<string> _invalidVips;

    public override DialogType DialogType =>
        DialogType.OverlappedClose;

    /// <summary>
    /// A new properties object is built on every read.
    /// </summary>
    public override DialogProperties? DialogProperties =>
        new()
        {
            Title = LocalizationResource.EditVipsTitle,
            Width = 1000,
            Height = 720
        };

    [Reactive]
    public string SearchTerm { get; set; }

    [Reactive]
    public ManageVipViewModel SelectedVip { get; set; }

    [ObservableAsProperty]
    public bool IsLimitReached { get; }

    [ObservableAsProperty]
    public int VipSelectionCount { get; }

    public ReadOnlyObservableCollection<ManageVipViewModel> Users => _users;

    public ReadOnlyObservableCollection<ManageVipViewModel> SelectedVips => _selectedVips;

    public ReactiveCommand<Unit, Unit> CommandMoveUpSelectedVip { get; }

    public ReactiveCommand<Unit, Unit> CommandMoveDownSelectedVip { get; }

    public ReactiveCommand<Unit, Unit> CommandRemoveSelectedVip { get; }

    public ManageVipsViewModel(IVipService vipService = null,
        IOneHubUserService oneHubUserService = null,
        IScheduler scheduler = null)
    {
        _vipService = vipService ?? Splat.Locator.Current.GetService<IVipService>();
        oneHubUserService ??= Splat.Locator.Current.GetService<IOneHubUserService>();

        var oneHubUsers = new SourceList<OneHubUser>();
        _vipAccounts = new SourceList<string>();

        // Both source lists stay empty until the load completes. For example, Vips [a, b, c] with
        // users a and c gives _vipAccounts [a, c] and unmatched [b].
        oneHubUserService.GetUsersAsync().Await(users =>
        {
            var availableVips = _vipService.Vips.Where(vipId => users.Any(user => user.Id == vipId));
            _invalidVips = _vipService.Vips.Where(vipId => users.All(user => user.Id != vipId));

            // The VIP ids are added before the users, so each user is sorted into the right list
            // as soon as it arrives.
            _vipAccounts.AddRange(availableVips);
            oneHubUsers.AddRange(users);
        });

        //Data gets loaded into columns
        var userFilter = this.WhenValueChanged(x => x.SearchTerm)
        .CombineLatest(_vipAccounts.CountChanged,
            (searchTerm, _) => new Func<OneHubUser, bool>(user =>
                !_vipAccounts.Items.Contains(user.Id)
                && (string.IsNullOrEmpty(searchTerm)
                    || user.FirstName.Contains(searchTerm, StringComparison.CurrentCultureIgnoreCase)
                    || user.LastName.Contains(searchTerm, StringComparison.CurrentCultureIgnoreCase))));

        // The filter is rebuilt when the search term or the VIP count changes. It drops users who
        // are already VIPs and matches the first or last name case-insensitively. A row's add
        // callback appends the id to _vipAccounts, which moves that user into the other list.
        _editVipAccountsSubscribe = oneHubUsers.Connect()
        .Filter(userFilter)
        .Transform(user => new ManageVipViewModel(user, false, () => _vipAccounts.Add(user.Id)))
        .Sort(SortExpressionComparer<ManageVipViewModel>.Ascending(x => x.Name))
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
        .Bind(out _users)
        .DisposeMany()
        .SubscribeWithErrorLogging(Logger, "Error in VIP accounts observable pipeline");

        //Data gets loaded into rows
        var selectedUserFilter = _vipAccounts.CountChanged.Select(_ => new Func<OneHubUser, bool>(user => _vipAccounts.Items.Contains(user.Id)));
        // A row's Position is the index of its id in _vipAccounts when the row is built, so a
        // newly added VIP goes last. AutoRefresh re-sorts the rows when a Position changes.
        // Removing a row triggers renumbering, and the row count feeds VipSelectionCount.
        _selectedVipsSubscribe = oneHubUsers.Connect()
        .Filter(selectedUserFilter)
        .Transform(user => new ManageVipViewModel(user, true, null, _vipAccounts.Items.IndexOf(user.Id)))
        .AutoRefresh(x => x.Position)
        .Sort(SortExpressionComparer<ManageVipViewModel>.Ascending(x => x.Position))
        .Bind(out _selectedVips)
        .OnItemRemoved(_ => AdjustPosition())
        .DisposeMany()
        .Count()
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
        .ToPropertyEx(this, x => x.VipSelectionCount);

        //Show warning when limit is reached
        _isLimitReachedSubscribe = this.WhenAnyValue(x => x.VipSelectionCount)
        .Select(x => x >= VipMaxSelectionCount)
        .ToPropertyEx(this, x => x.IsLimitReached);

        //Enable / disable move up and move down buttons
        var selectedVipPosition = this.WhenAnyValue(x => x.SelectedVip)
            .Select(vip => vip == null
                ? Observable.Return<int?>(null)
                : vip.WhenAnyValue(v => v.Position).Select(p => (int?)p))
            .Switch();

        // Switch follows the Position of whichever VIP is currently selected and gives null when
        // nothing is selected.
        var canMoveUpSelectedVip = selectedVipPosition
            .Select(position => position.HasValue && position > 0);

        // The count is combined in so that a change in list size re-checks the button. For
        // example, the row at position 2 of 3 becomes movable down once a fourth VIP is added.
        var canMoveDownSelectedVip = selectedVipPosition
            .CombineLatest(this.WhenAnyValue(x => x.VipSelectionCount), (position, _) => position)
            .Select(position => position.HasValue && position < _selectedVips.Count - 1);

        var canRemoveSelectedVip = this.WhenAnyValue(x => x.SelectedVip)
            .Select(x => x != null);

        CommandMoveUpSelectedVip = ReactiveCommand
        .Create(MoveUpSelectedVip, canMoveUpSelectedVip);

        CommandMoveDownSelectedVip = ReactiveCommand
        .Create(MoveDownSelectedVip, canMoveDownSelectedVip);

        CommandRemoveSelectedVip = ReactiveCommand
        .Create(RemoveSelectedVip, canRemoveSelectedVip);
    }

    /// <summary>
    /// Before users load, nothing is written. Unmatched ids are put back at the front. The sort key
    /// is the Position of the matching row, or -1 when no row matches, and OrderBy is stable. For
    /// example, unmatched [b], a at 1 and c at 0 gives [b, c, a].
    /// </summary>
    protected override bool SubmitEx()
    {
        if (IsInitialized())
        {
            _vipAccounts.InsertRange(_invalidVips, 0);

            var orderedVips = _vipAccounts.Items.OrderBy(vipAccount => _selectedVips.FirstOrDefault(vip => vip.UserId.Equals(vipAccount))?.Position ?? -1);
            _vipService.Replace(orderedVips.ToList());
        }
        return base.SubmitEx();
    }

    /// <summary>
    /// Closes gaps left by a removal. For example, positions 0, 2, 3 become 0, 1, 2.
    /// </summary>
    private void AdjustPosition()
    {
        var items = _selectedVips.OrderBy(item => item.Position).ToList();
        for (var i = 0; i < items.Count; i++)
        {
            items[i].Position = i;
        }
    }

    /// <summary>
    /// Swaps Position with the row above it. If no row holds that position, nothing changes.
    /// </summary>
    private void MoveUpSelectedVip()
    {
        var vip = SelectedVip;
        var newPosition = vip.Position - 1;

        var invalidVip = _selectedVips.FirstOrDefault(x => x.Position == newPosition);
        if (invalidVip == null)
        {
            return;
        }
        invalidVip.Position++;

        vip.Position--;

        SelectedVip = vip;
    }

    /// <summary>
    /// The same swap as moving up, done with the row below.
    /// </summary>
    private void MoveDownSelectedVip()
    {
        var vip = SelectedVip;
        var newPosition = vip.Position + 1;

        var invalidVip = _selectedVips.FirstOrDefault(x => x.Position == newPosition);
        if (invalidVip == null)
        {
            return;
        }
        invalidVip.Position--;

        vip.Position++;

        SelectedVip = vip;
    }

    /// <summary>
    /// Dropping the id changes the VIP count, which rebuilds both filters. The user then leaves the
    /// VIP rows and shows up again in the searchable list.
    /// </summary>
    private void RemoveSelectedVip()
    {
        _vipAccounts.Remove(SelectedVip?.UserId);
        SelectedVip = null;
    }

    private bool IsInitialized() =>
        _invalidVips != null;

    /// <summary>
    /// The three subscriptions and three commands are released once; the base class is still called
    /// on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _editVipAccountsSubscribe?.Dispose();
                _selectedVipsSubscribe?.Dispose();
                _isLimitReachedSubscribe?.Dispose();

                CommandMoveUpSelectedVip?.Dispose();
                CommandMoveDownSelectedVip?.Dispose();
                CommandRemoveSelectedVip?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}

/*
 * Makes an ItemsControl bottom-anchored while IsInverted is true. Each such control gets an
 * ItemsControlCapture, kept in a static dictionary, which hooks Loaded and then, once containers
 * exist, the inner ScrollViewer and the ItemsSource collection. Appending items at the end scrolls
 * to the bottom. Content growth while the user is scrolled up shifts the offset so the distance to
 * the bottom stays the same. Scrolling to within Gap of the top runs Command.
 */
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CYTEREN.UI.Helper.Properties
{
    public static class ItemsControlProperties
    {
        public static readonly DependencyProperty IsInvertedProperty = DependencyProperty.RegisterAttached
        (
            "IsInverted",
            typeof(bool),
            typeof(ItemsControlProperties),
            new PropertyMetadata(false, OnIsInvertedChanged)
        );

        public static bool GetIsInverted(DependencyObject d)
        {
            return (bool)d.GetValue(IsInvertedProperty);
        }

        public static void SetIsInverted(DependencyObject d, bool value)
        {
            d.SetValue(IsInvertedProperty, value);
        }

        /// <summary>
        /// Turning the flag off terminates and forgets the capture; turning it on creates one,
        /// hooks Loaded through Initialize, stores it and subscribes to Unloaded. The dictionary
        /// keeps each control referenced until the flag goes back to false.
        /// </summary>
        private static void OnIsInvertedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
            {
                return;
            }

            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;

            if (oldValue == true && newValue == true)
            {
                return;
            }

            if (oldValue)
            {
                if (!ItemsControlCaptures.TryGetValue(itemsControl, out var capture))
                {
                    return;
                }

                capture.Terminate();
                ItemsControlCaptures.Remove(itemsControl);

                return;
            }

            if (newValue)
            {
                ItemsControlCapture capture = new ItemsControlCapture(itemsControl);
                capture.Initialize();

                ItemsControlCaptures.Add(itemsControl, capture);
                itemsControl.Unloaded += OnItemsControlUnloaded;
            }
        }

        private static readonly Dictionary<ItemsControl, ItemsControlCapture> ItemsControlCaptures = [];

        /// <summary>
        /// Terminate drops the scroll and collection handlers, and Initialize re-hooks Loaded. The
        /// next load therefore finds the ScrollViewer and ItemsSource afresh and rereads Gap and
        /// Command.
        /// </summary>
        private static void OnItemsControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not ItemsControl itemsControl)
            {
                return;
            }

            if (!ItemsControlCaptures.TryGetValue(itemsControl, out var capture))
            {
                return;
            }

            capture.Terminate();
            capture.Initialize();
        }

        /// <summary>
        /// Offset in ScrollViewer units below which (and above 0) Command runs; the default is 50.
        /// </summary>
        public static readonly DependencyProperty GapProperty = DependencyProperty.RegisterAttached
        (
            "Gap", typeof(int), typeof(ItemsControlProperties), new PropertyMetadata(50)
        );

        public static int GetGap(DependencyObject d)
        {
            return (int)d.GetValue(GapProperty);
        }

        public static void SetGap(DependencyObject d, int value)
        {
            d.SetValue(GapProperty, value);
        }

        /// <summary>
        /// Executed with a null parameter, and only when CanExecute(null) is true.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached
        (
            "Command", typeof(ICommand), typeof(ItemsControlProperties), new PropertyMetadata(null)
        );

        public static ICommand GetCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }
    }

    public class ItemsControlCapture
    {
        public ItemsControlCapture(ItemsControl itemsControl)
        {
            _itemsControl = itemsControl;
        }

        public void Initialize()
        {
            _itemsControl.Loaded += OnLoaded;
        }

        public void Terminate()
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged -= OnScrollChanged;
            }

            if (_notifyCollectionChanged != null)
            {
                _notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
            }

            _itemsControl.Loaded -= OnLoaded;
        }

        /// <summary>
        /// Command and Gap are read here, so later changes apply only after the next load. If
        /// containers already exist it hooks both at once without scrolling; otherwise it waits for
        /// the generator.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _commandScrolledToTop = ItemsControlProperties.GetCommand(_itemsControl);
            _executeCommandTopGap = ItemsControlProperties.GetGap(_itemsControl);

            if (_itemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                RegisterScrollChanged();
                RegisterCollectionChanged();
                return;
            }

            _itemsControl.ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
        }

        /// <summary>
        /// Once containers are generated, this hooks scrolling and the collection and queues a
        /// scroll to the bottom for the initial content. It then unsubscribes itself.
        /// </summary>
        private void OnItemContainerStatusChanged(object? sender, EventArgs e)
        {
            var itemContainerGenerator = _itemsControl.ItemContainerGenerator;
            if (itemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            RegisterScrollChanged();
            RegisterCollectionChanged();
            ScrollToBottom();
            itemContainerGenerator.StatusChanged -= OnItemContainerStatusChanged;
        }

        private void RegisterScrollChanged()
        {
            // Without a ScrollViewer, scroll handling stays off and ScrollToBottom does nothing.
            _scrollViewer = _itemsControl.GetVisualDescendent<ScrollViewer>();

            if (_scrollViewer == null)
            {
                return;
            }

            _scrollViewer.ScrollChanged += OnScrollChanged;
        }

        private void RegisterCollectionChanged()
        {
            _notifyCollectionChanged = _itemsControl.ItemsSource as INotifyCollectionChanged;

            if (_notifyCollectionChanged == null)
            {
                return;
            }

            _notifyCollectionChanged.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// While an extent shrink is still being paid back, only the offset is recorded. The first
        /// branch handles growth that WPF did not already match with an equal offset move, while
        /// the user is below the top, not scrolling down, and the change did not come from an
        /// append. Example: previous offset 30, extent +400 and vertical change 0 give a target of
        /// 430, so the distance to the bottom is unchanged.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var extentHeightChange = e.ExtentHeightChange;
            var verticalChange = e.VerticalChange;
            var verticalOffset = e.VerticalOffset;

            if (!CheckExtentHeightChange(ref extentHeightChange))
            {
                _previousVerticalOffset = verticalOffset;
                return;
            }

            if (extentHeightChange > 0 && Math.Abs(extentHeightChange - verticalChange) > 0.1 && _previousVerticalOffset > 0 && _previousVerticalOffset >= verticalOffset && !_scrolledOnCollectionChanged)
            {
                e.Handled = true;

                var verticalOffsetTarget = extentHeightChange + _previousVerticalOffset - verticalChange;
                if (verticalOffsetTarget > 0)
                {
                    _scrollViewer!.ScrollToVerticalOffset(verticalOffsetTarget);
                }
            }
            else
            {
                // With Gap 50, offset 20 qualifies but 0 or 50 does not. The view is restored to
                // the last recorded offset if that was above zero, and the recorded offset is left
                // as it was.
                if (verticalOffset < _executeCommandTopGap && verticalOffset > 0 && !_scrolledOnCollectionChanged && _commandScrolledToTop?.CanExecute(null) == true)
                {
                    e.Handled = true;

                    if (_previousVerticalOffset > 0)
                    {
                        _scrollViewer!.ScrollToVerticalOffset(_previousVerticalOffset);
                    }
                    _commandScrolledToTop?.Execute(null);
                }
                else
                {
                    // A recorded shrink stops later growth of the same size from being treated as
                    // new content.
                    if (extentHeightChange < 0)
                    {
                        _falselyExtentHeightChange = extentHeightChange;
                    }

                    _previousVerticalOffset = verticalOffset;
                    _scrolledOnCollectionChanged = false;
                }
            }
        }
        
        /// <summary>
        /// Nets each extent change against a pending negative balance. While the sum stays negative
        /// it returns false; once it reaches zero or more, the sum replaces extentHeightChange.
        /// Example: balance -300 with change +500 gives 200; balance -300 with change +100 leaves
        /// -200 and returns false.
        /// </summary>
        private bool CheckExtentHeightChange(ref double extentHeightChange)
        {
            if (_falselyExtentHeightChange < 0)
            {
                var falselyExtentHeightChange = _falselyExtentHeightChange + extentHeightChange;
                _falselyExtentHeightChange += extentHeightChange;
                if (_falselyExtentHeightChange < 0)
                {
                    return false;
                }

                extentHeightChange = falselyExtentHeightChange;
            }

            return true;
        }

        /// <summary>
        /// Example: with 10 items, an add at index 9 scrolls, but an insert at 0 returns. Reset
        /// reports index -1, so it scrolls only when the control is empty. The marker set here
        /// makes the next scroll event skip both compensation and the top command.
        /// </summary>
        private void OnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                return;
            }

            var count = _itemsControl.Items.Count;
            var newStartingIndex = e.NewStartingIndex;

            if (count - 1 > newStartingIndex)
            {
                return;
            }

            _scrolledOnCollectionChanged = true;
            ScrollToBottom();
        }

        /// <summary>
        /// Queued at Background priority, behind pending layout and render work, so the scroll sees
        /// the extent that includes the new items.
        /// </summary>
        private void ScrollToBottom()
        {
            _itemsControl.Dispatcher.BeginInvoke(() =>
            {
                _scrollViewer?.ScrollToBottom();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private readonly ItemsControl _itemsControl;
        private ICommand? _commandScrolledToTop;
        private int _executeCommandTopGap;
        private ScrollViewer? _scrollViewer;
        private INotifyCollectionChanged? _notifyCollectionChanged;
        private double _previousVerticalOffset;
        private bool _scrolledOnCollectionChanged;
        private double _falselyExtentHeightChange;
    }
}

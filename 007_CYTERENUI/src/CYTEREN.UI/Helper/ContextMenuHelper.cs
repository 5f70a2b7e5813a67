/*
 * Builds WPF context menus on demand from ContextMenuEntry lists returned by a caller-supplied
 * factory, and attaches them to an element. The object-typed entry point routes
 * ContextMenuEventArgs to a path that finds the ContentControl owning a ContextMenu. It routes a
 * FrameworkElement to a path that assigns the menu and opens it directly. All paths share
 * CreateContextMenu, which turns entries and their sub-entries into MenuItems with optional SVG
 * icons. A null or empty entry list means no menu, and the event-based variants then mark the
 * event handled so nothing opens.
 */
using CYTEREN.UI.Models;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Helper
{
    public static class ContextMenuHelper
    {
        /// <summary>
        /// Dispatches on the runtime type of obj; any other type, including null, matches no case
        /// and nothing is shown.
        /// </summary>
        public static async Task ShowContextMenuAsync(object obj, Func<Task<List<ContextMenuEntry>>> contextMenuEntries)
        {
            switch (obj)
            {
                case ContextMenuEventArgs contextMenuEventArgs:
                    await ShowContextMenuAsync(contextMenuEventArgs, contextMenuEntries);
                    break;
                case FrameworkElement frameworkElement:
                    await ShowContextMenuAsync(frameworkElement, contextMenuEntries);
                    break;
            }
        }

        /// <summary>
        /// Given ContextMenuOpening args, this only assigns the built menu to frameworkElement and
        /// leaves the event unhandled, so WPF opens that menu itself. A null factory, a null or
        /// empty list, or a menu with no items marks the event handled instead, so no menu appears.
        /// </summary>
        public static void ShowContextMenu(this ContextMenuEventArgs e, FrameworkElement frameworkElement, Func<List<ContextMenuEntry>>? createContextMenuEntries)
        {
            List<ContextMenuEntry> contextMenuEntries = createContextMenuEntries?.Invoke();
            if (contextMenuEntries == null || contextMenuEntries.Count == 0)
            {
                e.Handled = true;
                return;
            }

            ContextMenu contextMenu = CreateContextMenu(contextMenuEntries);
            if (contextMenu.Items.Count > 0)
            {
                frameworkElement.ContextMenu = contextMenu;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The entries arrive only after an await, and by then the opening event has already
        /// returned to WPF. So the event is marked handled up front and the menu is opened
        /// explicitly through IsOpen.
        /// </summary>
        public static async Task ShowContextMenuAsync(this ContextMenuEventArgs e, FrameworkElement frameworkElement, Func<Task<List<ContextMenuEntry>>>? createContextMenuEntries)
        {
            if (createContextMenuEntries == null)
            {
                e.Handled = true;
                return;
            }

            e.Handled = true;
            List<ContextMenuEntry> contextMenuEntries = await createContextMenuEntries();
            if (contextMenuEntries == null || contextMenuEntries.Count == 0)
            {
                e.Handled = true;
                return;
            }

            ContextMenu contextMenu = CreateContextMenu(contextMenuEntries);
            if (contextMenu.Items.Count > 0)
            {
                frameworkElement.ContextMenu = contextMenu;
                contextMenu.IsOpen = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Picks the host element: the original source when it is a ContentControl that already has
        /// a ContextMenu, otherwise the visual ancestor ContentControl whose ContextMenu is set.
        /// When neither exists it returns without touching the event.
        /// </summary>
        private static async Task ShowContextMenuAsync(this ContextMenuEventArgs e, Func<Task<List<ContextMenuEntry>>>? createContextMenuEntries)
        {
            FrameworkElement? frameworkElement = e.OriginalSource as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }

            if (frameworkElement is not ContentControl contentControl || frameworkElement.ContextMenu == null)
            {
                contentControl = frameworkElement.GetVisualAncestor<ContentControl>(x => x.ContextMenu != null);
            }

            if (contentControl == null)
            {
                return;
            }

            await ShowContextMenuAsync(e, contentControl, createContextMenuEntries);
        }

        /// <summary>
        /// Without event args nothing is marked handled, so a null or empty list or an item-less
        /// menu leaves the element's current ContextMenu as it was; otherwise the new menu replaces
        /// it and opens at once.
        /// </summary>
        private static async Task ShowContextMenuAsync(FrameworkElement frameworkElement, Func<Task<List<ContextMenuEntry>>>? createContextMenuEntries)
        {
            List<ContextMenuEntry> contextMenuEntries = await createContextMenuEntries();
            if (contextMenuEntries == null || contextMenuEntries.Count == 0)
            {
                return;
            }

            ContextMenu contextMenu = CreateContextMenu(contextMenuEntries);
            if (contextMenu.Items.Count <= 0)
            {
                return;
            }

            frameworkElement.ContextMenu = contextMenu;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Adds one top-level MenuItem per entry in list order; an empty list gives a menu with no
        /// items, which callers treat as no menu.
        /// </summary>
        private static ContextMenu CreateContextMenu(IList<ContextMenuEntry> contextMenuEntries)
        {
            ContextMenu contextMenu = new ContextMenu();

            foreach (ContextMenuEntry contextMenuEntry in contextMenuEntries)
            {
                contextMenu.Items.Add(CreateMenuItem(contextMenuEntry));
            }

            return contextMenu;
        }

        /// <summary>
        /// Recurses into SubEntries when HasSubEntries is set, so the nesting depth follows the
        /// entry tree; Icon is built only when HasIcon is true and stays null otherwise.
        /// </summary>
        private static MenuItem CreateMenuItem(ContextMenuEntry contextMenuEntry)
        {
            Uri iconUri = contextMenuEntry.IconUri;
            MenuItem menuItem = new MenuItem
            {
                Header = contextMenuEntry.Title,
                Icon = contextMenuEntry.HasIcon ? CreateImage(iconUri) : null,
                Command = contextMenuEntry.Command,
                CommandParameter = contextMenuEntry.CommandParameter
            };

            if (contextMenuEntry.HasSubEntries)
            {
                foreach (ContextMenuEntry subEntry in contextMenuEntry.SubEntries)
                {
                    menuItem.Items.Add(CreateMenuItem(subEntry));
                }
            }

            return menuItem;
        }

        /// <summary>
        /// The icon is an SVGImage control loaded from the URI's string form, sized to its view box
        /// without stretching.
        /// </summary>
        private static SVGImage.SVG.SVGImage CreateImage(Uri iconUri)
        {
            return new SVGImage.SVG.SVGImage
            {
                Source = iconUri.ToString(),
                SizeType = SVGImage.SVG.SVGImage.eSizeType.ViewBoxToSizeNoStretch
            };
        }
    }
}

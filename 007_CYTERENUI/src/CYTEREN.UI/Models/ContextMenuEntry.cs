/*
 * Immutable context-menu item holding a title, optional icon, the command to run with its
 * parameter, and optional child items that make the menu a tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace CYTEREN.UI.Models;

public class ContextMenuEntry
{
    public ContextMenuEntry(string title, Uri? iconUri, ICommand command,
        object? commandParameter = null, IEnumerable<ContextMenuEntry>? subEntries = null)
    {
        Title = title;
        IconUri = iconUri;
        Command = command;
        CommandParameter = commandParameter;
        SubEntries = subEntries;
    }
    
    public string Title { get; }
    public Uri? IconUri { get; }
    public ICommand Command { get; }
    public object? CommandParameter { get; }
    public IEnumerable<ContextMenuEntry>? SubEntries { get; }
    public bool HasIcon => IconUri is not null;
    /// <summary>
    /// False when SubEntries is null or empty; Any() enumerates the sequence again on every read.
    /// </summary>
    public bool HasSubEntries => SubEntries?.Any() ?? false;
}

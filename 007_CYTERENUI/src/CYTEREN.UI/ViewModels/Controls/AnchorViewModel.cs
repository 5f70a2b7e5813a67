/*
 * Holds a title and an image address, both set once in the constructor and read-only after that.
 */
using System;
namespace CYTEREN.UI.ViewModels.Controls;

public class AnchorViewModel
{
    public string Title { get; }
    public Uri ImageUri { get; }

    public AnchorViewModel(string title, Uri imageUri)
    {
        Title = title;
        ImageUri = imageUri;
    }
}

using CYTEREN.UI.Controls;
using System;
using System.Windows.Input;

namespace CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls
{
	/// <summary>
	/// The "visual" view model for the workspace setup.
	/// </summary>
	public class WorkspaceSetupVisualViewModel : ReactiveUI.ReactiveObject, IGridExVisual
	{
		/// <inheritdoc />
		public string Title { get; }
		
		/// <inheritdoc />
		public Uri IconUri { get; }

		/// <inheritdoc />
		public AttachableType AttachableType { get; }

		/// <inheritdoc />
		[ReactiveUI.Fody.Helpers.Reactive]
		public bool IsAdjusting { get; set; }

		/// <inheritdoc />
		public bool IsLocked { get; set; }

		/// <inheritdoc />
		public ICommand DetachCommand { get;  }

		/// <summary>
		/// Creates a new instance of a workspace setup visual view model.
		/// </summary>
		/// <param name="workspaceSetupFrame">The workspace setup frame view model.</param>
		public WorkspaceSetupVisualViewModel(WorkspaceSetupFrameViewModel workspaceSetupFrame)
		{
			// Title, icon and attachable type are read once from the frame, so later changes on
			// the frame do not show here.
			Title = workspaceSetupFrame.Title;
			IconUri = workspaceSetupFrame.IconUri;
			AttachableType = workspaceSetupFrame.AttachableType;

			// The command keeps the frame it was built with, so running it always detaches that
			// frame's visual.
			DetachCommand = ReactiveUI.ReactiveCommand.Create(() => workspaceSetupFrame.DetachVisual());
		}
	}
}

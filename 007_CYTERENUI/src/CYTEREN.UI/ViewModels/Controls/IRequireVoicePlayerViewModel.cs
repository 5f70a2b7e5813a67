namespace CYTEREN.UI.ViewModels.Controls
{
	using System;
	using Domain.Models.Uci.Lists;

	/// <summary>
	///     A view model that hosts the voice player (VoicePlayerViewModel) and tells it which voicemail to play.
	/// </summary>
	public interface IRequireVoicePlayerViewModel
	{
		/// <summary>
		///     The voicemail (or recorded call) selected for playing; false if none is selected.
		/// </summary>
		bool TryGetVoiceMailInfo(out string voiceMailId, out DateTime voiceMailTimestamp, out UciVoiceFolder? uciVoiceFolder, out bool isRecordedCall);
	}
}

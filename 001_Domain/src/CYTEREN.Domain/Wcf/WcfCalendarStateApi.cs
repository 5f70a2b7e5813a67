/*
 * Keeps the latest calendar state reported by each named calendar source and folds them into one
 * combined state. Each call to OfficeCalendarStateChanged computes the combined state, stores the
 * source's new value, and computes it again. The CumulatedOfficeCalendarStateChanged event fires
 * only when those two combined values differ, so subscribers see changes of the combined state,
 * not every per-source report.
 */
using System.Collections.Concurrent;
using NLog;
using CYTEREN.Domain.WCF.Model;
using CYTEREN.Domain.WCF.Wcf;

namespace CYTEREN.Domain.Wcf
{
	public class WcfCalendarStateApi : CalendarStateApi
	{
		/// <summary>
		/// Keyed by calendar source name. Entries are overwritten but never removed, so a source
		/// keeps counting toward the combined state until it reports None.
		/// </summary>
		private readonly ConcurrentDictionary<string, UccOfficeCalendarState> _officeCalendarStateDictionary;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private readonly bool _isInterestedInCalendarState;

		public delegate void OfficeCalendarStateChangedHandler(UccOfficeCalendarState oldState, UccOfficeCalendarState newState);
		internal event OfficeCalendarStateChangedHandler CumulatedOfficeCalendarStateChanged;

		public WcfCalendarStateApi(bool isInterestedInCalendarState)
		{
			_isInterestedInCalendarState = isInterestedInCalendarState;
			_officeCalendarStateDictionary = new ConcurrentDictionary<string, UccOfficeCalendarState>();
		}

		public override void OfficeCalendarStateChanged(UccOfficeCalendarState oldOfficeCalendarState, UccOfficeCalendarState newOfficeCalendarState, string calendarSourceName)
		{
			_logger.Info($"{calendarSourceName}: Changed from {oldOfficeCalendarState} to {newOfficeCalendarState}");

			if (_officeCalendarStateDictionary.TryGetValue(calendarSourceName, out var x))
				_logger.Info("Old cached state: " + x);

			// Taking the combined state before and after the write lets one source's change be
			// judged against all the others.
			UccOfficeCalendarState oldCumulatedState = GetCumulatedOfficeCalendarState();
			_officeCalendarStateDictionary[calendarSourceName] = newOfficeCalendarState;
			UccOfficeCalendarState newCumulatedState = GetCumulatedOfficeCalendarState();

			// A source that moves between two states both ranked below another source's state
			// leaves the combined value unchanged, so no event is raised.
			if (oldCumulatedState == newCumulatedState)
			{
				_logger.Info("Cumulated state not changed: " + oldCumulatedState);
				return;
			}

			_logger.Info($"Cumulated state changed from {oldCumulatedState} to {newCumulatedState}");
			CumulatedOfficeCalendarStateChanged?.Invoke(oldCumulatedState, newCumulatedState);
		}

		public override bool IsClientInterestedInCalendarState()
		{
			return _isInterestedInCalendarState;
		}

		/// <summary>
		/// None counts as no contribution, and among the other values the largest enum value wins.
		/// An empty dictionary, or one holding only None, yields None. The first non-None value is
		/// adopted directly, so None never wins a comparison wherever it sits in the enum. Example:
		/// values {None, A, B} with B &gt; A give B.
		/// </summary>
		private UccOfficeCalendarState GetCumulatedOfficeCalendarState()
		{
			UccOfficeCalendarState result = UccOfficeCalendarState.None;
			foreach (UccOfficeCalendarState x in _officeCalendarStateDictionary.Values)
			{
				if (x == UccOfficeCalendarState.None)
					continue;

				if (result == UccOfficeCalendarState.None)
				{
					result = x;
					continue;
				}

				if (x > result)
					result = x;
			}

			return result;
		}
	}
}

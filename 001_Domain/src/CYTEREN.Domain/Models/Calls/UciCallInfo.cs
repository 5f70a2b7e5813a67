/*
 * Holds one call entry received through UCI, converting its state and deriving a local start time
 * from the reported duration.
 */
using System;
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Models.Calls;

public class UciCallInfo
{
    public string Description { get; set; }

    public int Duration { get; set; }

    public string Number { get; set; }

    public UciCallInfoState State { get; set; }

    public DateTime StartTime { get; set; }

    public bool IsAnonymous { get; }

    /// <summary>
    /// Only this constructor marks an entry anonymous; the UCI constructor leaves IsAnonymous
    /// false.
    /// </summary>
    public UciCallInfo()
    {
        IsAnonymous = true;
    }

    internal UciCallInfo(CallInfo callInfo)
    {
        var now = DateTime.Now;

        Description = callInfo.getDescription();
        Duration = callInfo.getDuration();
        Number = callInfo.getNumber();
        State = UciUtils.ConvertCallInfoState(callInfo.getState());
        // Duration is read as seconds: at 10:00:00 with Duration 90, StartTime becomes 09:58:30.
        StartTime = now.Subtract(new TimeSpan(0, 0, Duration));
    }
}

namespace CYTEREN.Domain.Services.Common.Utils;

/// <summary>The outcome of sending a chat message: 0 when it went out.</summary>
public enum ErrorCode
{
    NoError = 0
}

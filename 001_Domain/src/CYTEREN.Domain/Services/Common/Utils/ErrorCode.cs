namespace CYTEREN.Domain.Services.Common.Utils;

public enum ErrorCode
{
    NoError
}

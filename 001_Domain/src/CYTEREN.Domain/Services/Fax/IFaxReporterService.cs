namespace CYTEREN.Domain.Services.Fax;

public interface IFaxReporterService
{
}

// Stands in for the maker's library Cyvatra.Libraries.CSharp.Abstractions, which can't be had here.
namespace Cyvatra.Libraries.CSharp.Abstractions.Reports;

public interface IBugReporter
{
    Task ProcessExceptionAsync(string tag, Exception exception);
}

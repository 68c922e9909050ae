/*
 * Describes a property name, an update string and an optional string-to-value converter.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Partial.Abstractions;

public interface IUpdateContainer
{
    string Property { get; }
    string Update { get; }
    Func<string, object?>? Converter { get; }
}

// Stands in for the maker's library Cyvatra.Libraries.CSharp.Abstractions, which can't be had here.
namespace Cyvatra.Libraries.CSharp.Abstractions.Db;

public interface IDataType<TKey>
{
    TKey Id { get; set; }
    bool Deleted { get; set; }
    DateTimeOffset? DeletedAt { get; set; }
    DateTime CreatedAt { get; set; }
    DateTime UpdatedAt { get; set; }
}

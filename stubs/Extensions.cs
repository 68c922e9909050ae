// Stands in for the maker's library Cyvatra.Libraries.CSharp.Extensions, which can't be had here.
namespace Cyvatra.Libraries.CSharp.Extensions;

public static class CommonExtensions
{
    public static string GetTag(this Type type) => type.FullName ?? type.Name;

    public static DateTime ParseTimestamp(this long milliseconds)
        => DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;

    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();

    public static SortedDictionary<TKey, TValue> ToSortedDictionary<TSource, TKey, TValue>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, TValue> valueSelector,
        bool replace)
        where TKey : notnull
    {
        var dictionary = new SortedDictionary<TKey, TValue>();
        foreach (var item in source)
        {
            if (replace)
                dictionary[keySelector(item)] = valueSelector(item);
            else
                dictionary.Add(keySelector(item), valueSelector(item));
        }
        return dictionary;
    }
}

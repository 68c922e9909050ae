// Stands in for the maker's library Cyvatra.Libraries.CSharp.Tools, which can't be had here.
using System.Collections.Concurrent;
using System.Reflection;

namespace Cyvatra.Libraries.CSharp.Tools.Members;

public static class MembersCache
{
    private static readonly ConcurrentDictionary<Type, IReadOnlyList<Member>> members = new();

    public static IReadOnlyList<Member> Members<T>()
        => members.GetOrAdd(typeof(T), type => type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => new Member(p.Name, p.SetMethod?.IsPublic == true, p.PropertyType))
            .ToArray());
}

public record Member(string Name, bool CanWrite, Type Type);

/*
 * Wraps a key so it can be compared by a dedicated comparer that handles null containers and null
 * keys. Comparator treats two nulls at the same level as equal. Otherwise it delegates to the
 * key's own Equals and GetHashCode.
 */
using System.Collections.Generic;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

internal sealed class KeyContainer<TKey>
{
    private readonly TKey _raw;

    internal KeyContainer(TKey raw)
    {
        _raw = raw;
    }

    #region × Comparator ×

    internal sealed class Comparator : IEqualityComparer<KeyContainer<TKey>>
    {
        #region × IEqualityComparer<KeyContainer<TKey>> Members ×

        bool IEqualityComparer<KeyContainer<TKey>>.Equals(KeyContainer<TKey>? left, KeyContainer<TKey>? right)
        {
            if (left is null && right is null)
            {
                return true;
            }
            if (left is null)
            {
                return false;
            }
            if (right is null)
            {
                return false;
            }
            // Two containers holding null keys are equal, which matches GetHashCode returning 0
            // for both.
            if (left._raw is null && right._raw is null)
            {
                return true;
            }
            if (left._raw is null)
            {
                return false;
            }
            if (right._raw is null)
            {
                return false;
            }

            // Equality is decided by the left key's Equals, so a key type with an asymmetric
            // Equals depends on argument order.
            return left._raw.Equals(right._raw);
        }

        int IEqualityComparer<KeyContainer<TKey>>.GetHashCode(KeyContainer<TKey>? container)
        {
            if (container is null)
            {
                // A null container and a null key both hash to 0; they are not equal to each
                // other, but sharing a hash is allowed.
                return 0;
            }
            if (container._raw is null)
            {
                return 0;
            }

            return container._raw.GetHashCode();
        }

        #endregion
    }

    #endregion
}

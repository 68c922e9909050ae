/*
 * Factory methods that build CollectionsSynchronizer instances from three adapter kinds:
 * boolean-returning adapters and binding adapters are wrapped into the atomic contract, and atomic
 * adapters are used directly. Custom applies a caller-supplied settings action. ForPartialImport
 * applies a preset that adds and updates but does not remove. ForSync keeps only the adapter's key
 * selector and applies a full-import preset that allows removal only.
 */
using System;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;

public static class CollectionsSynchronizerBuilder
{
    public static CollectionsSynchronizer<TEntity, TKey> Custom<TEntity, TKey>(
        Expression<Func<TEntity, TKey>> keySelector,
        Func<TEntity, TEntity, bool> updater,
        Action<CollectionsSynchronizerSettings>? setupAction = null)
        where TEntity : class
    {
        // The delegate form goes through SimpleAdapter and then the ICollectionSynchronizeAdapter
        // overload, so it also gets the boolean wrapper.
        var adapter = new SimpleAdapter<TEntity, TKey>(keySelector, updater);
        return Custom(adapter, setupAction);
    }

    public static CollectionsSynchronizer<TEntity, TKey> Custom<TEntity, TKey>(
        ICollectionSynchronizeAdapter<TEntity, TKey> adapter,
        Action<CollectionsSynchronizerSettings>? setupAction = null)
        where TEntity : class
    {
        // The wrapper turns the adapter's true or false result into Full or Empty entity changes.
        return new CollectionsSynchronizer<TEntity, TKey>(
            new CollectionsSynchronizeAdapterWrapper<TEntity, TKey>(adapter),
            setupAction);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForPartialImport<TEntity, TKey>(
        ICollectionSynchronizeAdapter<TEntity, TKey> adapter)
        where TEntity : class
    {
        return new CollectionsSynchronizer<TEntity, TKey>(
            new CollectionsSynchronizeAdapterWrapper<TEntity, TKey>(adapter),
            SetupForPartialImport);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForSync<TEntity, TKey>(
        ICollectionSynchronizeAdapter<TEntity, TKey> adapter)
        where TEntity : class
    {
        // The check is needed because adapter.KeySelector is read below; without it, a null
        // adapter would fail with a NullReferenceException instead of naming the argument.
        if (adapter == null)
        {
            throw new ArgumentNullException(nameof(adapter));
        }

        // Only the key selector is kept and the adapter's update logic is discarded, which fits
        // the sync preset because it disallows updates anyway.
        return ForSync(adapter.KeySelector);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForSync<TEntity, TKey>(
        Expression<Func<TEntity, TKey>> keySelector)
        where TEntity : class
    {
        // The updater always returns false, so no entity is ever reported as changed even if
        // updates were allowed.
        var adapter = new SimpleAdapter<TEntity, TKey>(keySelector, (_, _) => false);
        return Custom(adapter, SetupForSync);
    }

    public static CollectionsSynchronizer<TEntity, TKey> Custom<TEntity, TKey>(
        ICollectionAtomicSynchronizeAdapter<TEntity, TKey> adapter,
        Action<CollectionsSynchronizerSettings>? setupAction = null)
        where TEntity : class
    {
        // Atomic adapters already return EntityChanges, so no wrapper is needed.
        return new CollectionsSynchronizer<TEntity, TKey>(adapter, setupAction);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForPartialImport<TEntity, TKey>(
        ICollectionAtomicSynchronizeAdapter<TEntity, TKey> adapter)
        where TEntity : class
    {
        return new CollectionsSynchronizer<TEntity, TKey>(adapter, SetupForPartialImport);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForSync<TEntity, TKey>(
        ICollectionAtomicSynchronizeAdapter<TEntity, TKey> adapter)
        where TEntity : class
    {
        if (adapter == null)
        {
            throw new ArgumentNullException(nameof(adapter));
        }

        return ForSync(adapter.KeySelector);
    }

    public static CollectionsSynchronizer<TEntity, TKey> Custom<TEntity, TKey>(
        ICollectionBindingSynchronizeAdapter<TEntity, TKey> adapter,
        Action<CollectionsSynchronizerSettings>? setupAction = null)
        where TEntity : class
    {
        return new CollectionsSynchronizer<TEntity, TKey>(
            new CollectionsSynchronizeBindingAdapterWrapper<TEntity, TKey>(adapter),
            setupAction);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForPartialImport<TEntity, TKey>(
        ICollectionBindingSynchronizeAdapter<TEntity, TKey> adapter)
        where TEntity : class
    {
        return new CollectionsSynchronizer<TEntity, TKey>(
            new CollectionsSynchronizeBindingAdapterWrapper<TEntity, TKey>(adapter),
            SetupForPartialImport);
    }

    public static CollectionsSynchronizer<TEntity, TKey> ForSync<TEntity, TKey>(
        ICollectionBindingSynchronizeAdapter<TEntity, TKey> adapter)
        where TEntity : class
    {
        if (adapter == null)
        {
            throw new ArgumentNullException(nameof(adapter));
        }

        return ForSync(adapter.KeySelector);
    }

    /// <summary>
    /// Compared with the constructor defaults (Full mode, everything allowed), this preset changes
    /// only ImportMode and AllowRemove. Setting AllowAdd and AllowUpdate explicitly keeps the
    /// preset independent of those defaults.
    /// </summary>
    private static void SetupForPartialImport(CollectionsSynchronizerSettings settings)
    {
        settings.ImportMode = ImportMode.Partial;
        settings.AllowAdd = true;
        settings.AllowUpdate = true;
        settings.AllowRemove = false;
    }

    /// <summary>
    /// Keeps the default Full import mode and AllowRemove but turns off adding and updating, which
    /// leaves removal as the only allowed operation and matches ForSync's updater that always
    /// returns false.
    /// </summary>
    private static void SetupForSync(CollectionsSynchronizerSettings settings)
    {
        settings.ImportMode = ImportMode.Full;
        settings.AllowAdd = false;
        settings.AllowUpdate = false;
        settings.AllowRemove = true;
    }
}

/*
 * Mutable flags that steer a collections synchronizer: an import mode plus separate switches for
 * adding, updating and removing entries, defaulting to full import with all three allowed.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;

public class CollectionsSynchronizerSettings
{
    public CollectionsSynchronizerSettings()
    {
        ImportMode = ImportMode.Full;
        AllowAdd = true;
        AllowUpdate = true;
        AllowRemove = true;
    }

    public ImportMode ImportMode { get; set; }
    public bool AllowAdd { get; set; }
    public bool AllowUpdate { get; set; }
    public bool AllowRemove { get; set; }

    /// <summary>
    /// Overwrites all four values from a group synchronizer's settings, taking the mode from its
    /// InsideGroupImportMode rather than from any outer mode.
    /// </summary>
    internal void Apply(GroupsSynchronizerSettings group)
    {
        ImportMode = group.InsideGroupImportMode;
        AllowAdd = group.AllowAdd;
        AllowUpdate = group.AllowUpdate;
        AllowRemove = group.AllowRemove;
    }
}

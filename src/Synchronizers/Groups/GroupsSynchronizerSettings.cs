/*
 * Options for a groups synchronizer: the import mode for the set of groups and, separately, inside
 * each group, plus flags gating adds, updates and removals. Defaults are full mode at both levels
 * with every change allowed.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups
{
    public class GroupsSynchronizerSettings
    {
        public GroupsSynchronizerSettings() 
        {
            ImportMode = Settings.ImportMode.Full;
            InsideGroupImportMode = Settings.ImportMode.Full;
            AllowAdd = true;
            AllowUpdate = true;
            AllowRemove = true;
        }

        public ImportMode ImportMode { get; set; }
        public ImportMode InsideGroupImportMode { get; set; }

        public bool AllowAdd { get; set; }
        public bool AllowUpdate { get; set; }
        public bool AllowRemove { get; set; }
    }
}

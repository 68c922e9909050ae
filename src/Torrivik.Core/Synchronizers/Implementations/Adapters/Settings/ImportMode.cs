namespace Torrivik.Core.Synchronizers.Implementations.Adapters.Settings
{
    public enum ImportMode
    {
        Full = 1,
        Partial = 2
    }
}

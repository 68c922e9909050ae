/*
 * Defines two import modes numbered from one, so default zero matches neither.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings
{
    public enum ImportMode
    {
        Full = 1,
        Partial = 2
    }
}

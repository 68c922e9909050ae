/*
 * Chooses between soft and hard removal for the synchronization provider; the private constructor
 * leaves callers only the two presets, each freshly built.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;

public class SynchronizationProviderOptions
{
    private SynchronizationProviderOptions()
    {
        SoftRemoval = false;
    }

    public bool SoftRemoval { get; init; }

    public static SynchronizationProviderOptions UseSoftRemoval
        => new() { SoftRemoval = true };

    public static SynchronizationProviderOptions UseHardRemoval
        => new() { SoftRemoval = false };
}

using Xunit;

namespace Game.Tests
{
    // Tests that touch the engine stand-in's or the game's global state run one after another.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }
}

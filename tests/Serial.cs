using Xunit;

namespace Telrira.Tests
{
    /// <summary>
    /// Tests that swap Console.Out, set Concurrent.counter or hold Worker.AbortWait run alone.
    /// </summary>
    [CollectionDefinition("Serial", DisableParallelization = true)]
    public class Serial
    {
    }
}

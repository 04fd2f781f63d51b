using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 2)]

namespace Game.Tests
{
	[CollectionDefinition("in-process", DisableParallelization = true)]
	public class InProcessCollection { }
}

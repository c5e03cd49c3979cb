using Xunit;

// The engine stand-in keeps one scene and one player loop, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The engine stand-in and the Rapid clocks are static, as in the engine: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

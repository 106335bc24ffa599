using Xunit;

// The engine stand-in's objects and player loop are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

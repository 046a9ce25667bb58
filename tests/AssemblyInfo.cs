using Xunit;

// The parts share process-wide state (the registry, static settings), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

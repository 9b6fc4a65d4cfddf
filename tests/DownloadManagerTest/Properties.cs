using Xunit;

// The programs keep static state (settings, the saved download list, the language), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The program keeps its state in statics and its files in the current directory, so tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

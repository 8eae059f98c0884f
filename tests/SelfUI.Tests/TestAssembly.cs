using Xunit;

// Tests share process state (environment, current directory, the handlers' statics and the log
// file), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

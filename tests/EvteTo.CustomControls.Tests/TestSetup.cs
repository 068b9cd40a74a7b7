using Xunit;

// The controls share one WinForms thread state under Mono: run the tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

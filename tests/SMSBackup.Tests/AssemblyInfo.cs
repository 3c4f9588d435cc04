using Xunit;

// The app keeps its state in statics (settings, the view model, the phone stand-in), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

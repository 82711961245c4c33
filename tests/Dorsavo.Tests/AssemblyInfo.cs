using Xunit;

// The test classes run one after the other: Mono's type loader, asked by several threads at once (the
// client's code and the plug-ins built on WPF being loaded by parallel test classes), now and then fails
// with a TypeLoadException; and the client's server address (HSCommClient.CommHeadParams) is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

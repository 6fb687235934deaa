using Xunit;

// Xamarin.Forms state, the environment setting and the API's constants are static: run serially.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

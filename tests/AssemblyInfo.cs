using Xunit;

// The tests start eetw.exe processes that open the same X display; started at once, one of them
// may fail to open it
[assembly: CollectionBehavior(DisableTestParallelization = true)]

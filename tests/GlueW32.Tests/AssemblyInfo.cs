// The tests change the working directory's drive entries and start processes that find the test's window.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

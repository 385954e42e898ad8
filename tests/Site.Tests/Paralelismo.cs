// The tests share one running site and database, and some count what a section lists.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

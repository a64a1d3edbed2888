// The licence switch and the forms are shared by the whole process: run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

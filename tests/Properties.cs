// The stand-in's state is static and Windows Forms wants one thread at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

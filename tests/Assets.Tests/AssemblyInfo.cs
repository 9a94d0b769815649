// the stand-in's scene is one for the whole process: tests that run frames run one at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

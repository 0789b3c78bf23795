using Xunit;

// The program keeps its device, log and textures in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

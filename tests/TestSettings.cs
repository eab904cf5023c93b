using Xunit;

// The program's IoC container (MvvmCross's Mvx) and several settings objects are process-wide, so
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// WinForms under Mono keeps one message loop and one set of static profile events: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

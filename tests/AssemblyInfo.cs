// The forms share one display and Application.OpenForms, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

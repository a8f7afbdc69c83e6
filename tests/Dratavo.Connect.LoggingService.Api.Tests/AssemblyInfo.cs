using Xunit;

// The logging client validates servers against one process-wide root (a static handler that
// SetRootCertificate clears and refills), so the hosts of these tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Tells <see cref="TransformationSequence{T}" /> whether to run the next step.
    /// </summary>
    public enum TransformationStatus
    {
        Continue,
        Stop,
        Cancel
    }
}

namespace Zalritro.PSM.Core.Interfaces
{
    /// <summary>
    /// Succeed is the zero value, so a response counts as Succeed unless its sender sets another.
    /// </summary>
    public enum MessageProcessingStatus
    {
        Succeed,
        Failed
    }
}

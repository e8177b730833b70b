namespace Zalritro.PSM.Core.Interfaces
{
    /// <summary>
    /// Takes each received body in turn, in place of gathering them into the client's result.
    /// </summary>
    public interface IBatchListProcessor<L>
    {
        void Process(object body);
    }
}

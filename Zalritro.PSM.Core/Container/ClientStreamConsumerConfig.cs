using System;

namespace Zalritro.PSM.Core.Container
{
    /// <summary>
    /// How many listeners a stream consumer runs, and how long each one listens.
    /// </summary>
    public class ClientStreamConsumerConfig
    {
        public int ParallelTasks { get; set; }

        public TimeSpan LifeTime { get; set; }
    }
}

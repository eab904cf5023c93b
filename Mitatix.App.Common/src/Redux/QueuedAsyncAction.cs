namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// A message representing an asynchronous operation grouping them into
    /// queues, so only one of any same type of message is executing at the
    /// same time
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class QueuedAsyncAction<T> : AsyncAction<T>
    {
        /// <summary>
        /// Actions sharing a queue name run one at a time.
        /// </summary>
        public string QueueName { get; }

        protected QueuedAsyncAction(string type, string queueName) : base(type) { 
            QueueName = queueName;
        }
    
        /// <summary>
        /// Actions with no queue name share one default queue and so serialize with each other.
        /// </summary>
        protected QueuedAsyncAction(string type) : this(type, "__DEFAULT__QUEUE__")
        {
        }
    }
}

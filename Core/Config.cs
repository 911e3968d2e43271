/*
 * Defines the paths of two local private message queues, one for orders and one for responses, and
 * rebuilds both as transactional queues.
 */
namespace Core
{
    using System.Messaging;

    public static class Config
    {
        public static readonly string OrderQueueConnectionString = ".\\private$\\Order";
        public static readonly string OrderResponseQueueConnectionString = ".\\private$\\OrderResponse";

        /// <summary>
        /// Each existing queue is deleted before it is recreated, so any messages still waiting in
        /// either queue are discarded.
        /// </summary>
        public static void PrepareMSMQ()
        {
            if (MessageQueue.Exists(OrderQueueConnectionString))
                MessageQueue.Delete(OrderQueueConnectionString);

            if (MessageQueue.Exists(OrderResponseQueueConnectionString))
                MessageQueue.Delete(OrderResponseQueueConnectionString);

            // The true argument makes both queues transactional, which matches the transactional
            // send in OrderService.
            MessageQueue.Create(OrderQueueConnectionString, true);
            MessageQueue.Create(OrderResponseQueueConnectionString, true);
        }
    }
}

/*
 * Sends an order to the order queue and blocks the caller until a reply with a matching label
 * appears on the response queue. PlaceOrder sends the message, then resets the shared signal and
 * result field. It then hands the sent message's ID to a thread-pool worker that polls the
 * response queue. The worker stores its copy of the reply in returnedOrderInfo and sets the
 * signal, after which PlaceOrder copies a reply with a non-empty OrderID into the caller's order.
 */
namespace Core
{
    using System;
    using System.Messaging;
    using System.Threading;

    public class OrderService
    {
        /// <summary>
        /// Starts signalled, so PlaceOrder resets it before waiting; WaitOne then returns only
        /// after the worker sets it.
        /// </summary>
        private EventWaitHandle signal = new EventWaitHandle(true, EventResetMode.ManualReset);
        private OrderInfo returnedOrderInfo = null;

        public bool PlaceOrder(OrderInfo order)
        {
            string correlationID = this.SendOrder2Queue(order);
            this.signal.Reset();
            this.returnedOrderInfo = null;
            // The worker matches a reply by a Label equal to this message ID, not by
            // CorrelationId.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.CheckResponseQueue), correlationID);
            // Waits with no timeout, so the call returns only once a matching reply has been
            // received.
            this.signal.WaitOne();
            // A missing reply or an empty OrderID returns false and leaves the caller's order
            // unchanged.
            if (this.returnedOrderInfo != null && !this.returnedOrderInfo.OrderID.Equals(Guid.Empty))
            {
                this.CloneOrder(order, this.returnedOrderInfo);
                return true;
            }
            else
                return false;
        }

        private void CloneOrder(OrderInfo dest, OrderInfo src)
        {
            dest.FirstName = src.FirstName;
            dest.LastName = src.LastName;
            dest.BuyWhat = src.BuyWhat;
            dest.OrderID = src.OrderID;
        }

        private string SendOrder2Queue(OrderInfo order)
        {
            MessageQueue responseQueue = new MessageQueue(Config.OrderResponseQueueConnectionString);
            MessageQueue queue = new MessageQueue(Config.OrderQueueConnectionString);
            MessageQueueTransaction transaction = new MessageQueueTransaction();
            Message msg = new Message();
            msg.Body = order;
            msg.ResponseQueue = responseQueue;
            msg.Formatter = new XmlMessageFormatter(new Type[] { typeof(OrderInfo) });
            transaction.Begin();
            queue.Send(msg, transaction);
            transaction.Commit();
            queue.Close();
            responseQueue.Close();

            // Send fills in Id, and that value is the key a reply must carry in its Label.
            return msg.Id;
        }

        private void CheckResponseQueue(Object state)
        {
            string correlationID = (string)state;
            MessageQueue queue = new MessageQueue(Config.OrderResponseQueueConnectionString);
            queue.Formatter = new XmlMessageFormatter(new Type[] { typeof(OrderInfo) });
            while (true)
            {
                // Polls every 200 ms. GetAllMessages only reads the messages, so replies to other
                // orders stay queued.
                Thread.Sleep(200);
                Message[] msgs = queue.GetAllMessages();
                string msgID = string.Empty;
                foreach (Message msg in msgs)
                {
                    if (msg.Label == correlationID)
                    {
                        msgID = msg.Id;
                        break;
                    }
                }
                if (msgID != string.Empty)
                {
                    // Only the matched message is removed from the queue.
                    Message msg = queue.ReceiveById(msgID);
                    OrderInfo temp = (OrderInfo)msg.Body;
                    this.returnedOrderInfo = new OrderInfo();
                    this.returnedOrderInfo.FirstName = temp.FirstName;
                    this.returnedOrderInfo.LastName = temp.LastName;
                    this.returnedOrderInfo.BuyWhat = temp.BuyWhat;
                    this.returnedOrderInfo.OrderID = temp.OrderID;
                    break;
                }
            }
            queue.Close();
            this.signal.Set();
        }
    }
}

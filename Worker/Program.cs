/*
 * A console worker that waits two seconds, then loops forever taking orders off the configured
 * MSMQ queue, tagging each with a processed note and a new order ID, and sending it back when the
 * sender named a response queue.
 */
using System;
using System.Messaging;
using Core;
using System.Threading;

namespace Worker
{
    class Program
    {
        static void Main(string[] args)
        {
            Thread.Sleep(2000);
            string queueName = Config.OrderQueueConnectionString;

            // A missing queue ends the program instead of being created.
            if (!MessageQueue.Exists(queueName))
            {
                Console.WriteLine("msmq not exist.");
                return;
            }
            var queue = new MessageQueue(queueName) { Formatter = new XmlMessageFormatter(new[] { typeof(OrderInfo) }) };

            var tran = new MessageQueueTransaction();
            while (true)
            {
                // Receive blocks until a message arrives, so the loop does not spin.
                var msg = queue.Receive();
                Console.WriteLine("processing {0}", msg.Id);

                // process
                var info = (OrderInfo)msg.Body;
                info.FirstName += ", processed on " + DateTime.Now.ToString();
                info.OrderID = Guid.NewGuid();

                // return response
                if (msg.ResponseQueue != null)
                {
                    // Label holds the request's message ID so a reply can be matched to its
                    // request.
                    var resp = new Message()
                    {
                        Body = info,
                        Label = msg.Id,
                        Formatter = new XmlMessageFormatter(new[] { typeof(OrderInfo) })
                    };

                    // begin, send and commit
                    tran.Begin();
                    msg.ResponseQueue.Send(resp, tran);
                    tran.Commit();
                }

                Console.WriteLine("done");
            }
        }
    }
}

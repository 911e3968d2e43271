/*
 * Runs the Worker and Consumer programs in-process and drives the order service through the
 * file-backed queues, checking console output and what stays on the queues. Each test instance
 * points MSMQ_ROOT at a fresh temp folder and routes Console output into a StringWriter, and
 * Dispose deletes that folder. Programs start by assembly name on thread-pool tasks, and awaited
 * ones get thirty seconds.
 */
namespace Tests
{
    using System;
    using System.IO;
    using System.Messaging;
    using System.Reflection;
    using System.Threading.Tasks;
    using Core;
    using Xunit;

    /// <summary>
    /// One class, so the tests run one at a time; each gets its own queue root.
    /// </summary>
    public class OrderTests : IDisposable
    {
        /// <summary>
        /// The queue code reads MSMQ_ROOT on every path lookup, so a new folder per instance starts
        /// each test with no queues.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly StringWriter output = new StringWriter();

        public OrderTests()
        {
            Environment.SetEnvironmentVariable("MSMQ_ROOT", this.root);
            // SetOut is process-wide, so the started programs also write into this writer.
            Console.SetOut(this.output);
        }

        public void Dispose()
        {
            // The root exists only once some queue folder was created, and Directory.Delete throws
            // on a missing folder.
            if (Directory.Exists(this.root))
                Directory.Delete(this.root, true);
        }

        private static Task Start(string program)
        {
            return Task.Run(() => Assembly.Load(program).EntryPoint.Invoke(null, new object[] { new string[0] }));
        }

        [Fact]
        public async Task ConsumerGetsTheOrderProcessedByTheWorker()
        {
            // The Worker task is discarded, not awaited.
            _ = Start("Worker");
            Console.SetIn(new StringReader(Environment.NewLine));
            await Start("Consumer").WaitAsync(TimeSpan.FromSeconds(30));
            // The lookahead rejects Guid.Empty, so the Worker must have set a real OrderID.
            Assert.Matches("Processed OrderID--->(?!" + Guid.Empty + ")[0-9a-f-]{36}", this.output.ToString());
            Assert.Contains("Processed FirstName--->jane, processed on ", this.output.ToString());
        }

        [Fact]
        public async Task WorkerWithoutQueueEnds()
        {
            await Start("Worker").WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Contains("msmq not exist.", this.output.ToString());
        }

        [Fact]
        public async Task PlaceOrderFailsOnEmptyOrderIdAndLeavesOtherReplies()
        {
            Config.PrepareMSMQ();
            OrderInfo order = new OrderInfo { FirstName = "jane" };
            // PlaceOrder runs in the background so the test can answer its request meanwhile.
            Task<bool> placed = Task.Run(() => new OrderService().PlaceOrder(order));
            XmlMessageFormatter formatter = new XmlMessageFormatter(new[] { typeof(OrderInfo) });
            // Receive blocks until the request's file appears, then deletes it.
            Message request = new MessageQueue(Config.OrderQueueConnectionString) { Formatter = formatter }.Receive();
            MessageQueueTransaction transaction = new MessageQueueTransaction();
            transaction.Begin();
            // Both replies are committed together; only the second carries the request's Id as its
            // label.
            foreach (string label in new[] { "other", request.Id })
                request.ResponseQueue.Send(new Message { Body = new OrderInfo { FirstName = "changed" }, Label = label, Formatter = formatter }, transaction);
            transaction.Commit();

            Assert.False(await placed.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.Equal("jane", order.FirstName);
            Assert.Equal(Guid.Empty, order.OrderID);
            // PlaceOrder consumed only the reply labelled with its request Id.
            Message other = Assert.Single(new MessageQueue(Config.OrderResponseQueueConnectionString).GetAllMessages());
            Assert.Equal("other", other.Label);
        }

        [Fact]
        public void PrepareMSMQDropsPendingMessages()
        {
            Config.PrepareMSMQ();
            MessageQueueTransaction transaction = new MessageQueueTransaction();
            transaction.Begin();
            // Send serializes through the message's own Formatter, so it must be set here.
            new MessageQueue(Config.OrderQueueConnectionString).Send(new Message { Body = new OrderInfo(), Formatter = new XmlMessageFormatter(new[] { typeof(OrderInfo) }) }, transaction);
            transaction.Commit();
            Config.PrepareMSMQ();
            Assert.Empty(new MessageQueue(Config.OrderQueueConnectionString).GetAllMessages());
        }
    }
}

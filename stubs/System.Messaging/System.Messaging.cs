// Stand-in for Windows Message Queuing (MSMQ), which Linux lacks: a queue is a folder and a message a
// file in it, under the folder that MSMQ_ROOT names (default: msmq in the system's temp folder), so
// separate processes exchange messages. Only the members that this project calls are here.
namespace System.Messaging
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    public class MessageQueue
    {
        private readonly string path;
        private readonly string folder;

        public MessageQueue(string path)
        {
            this.path = path;
            this.folder = Folder(path);
        }

        public XmlMessageFormatter Formatter { get; set; }

        public static bool Exists(string path)
        {
            return Directory.Exists(Folder(path));
        }

        public static void Delete(string path)
        {
            Directory.Delete(Folder(path), true);
        }

        public static void Create(string path, bool transactional)
        {
            Directory.CreateDirectory(Folder(path));
        }

        /// <summary>
        /// Gives the message its Id and writes it aside; it shows on the queue at the transaction's Commit.
        /// </summary>
        public void Send(Message message, MessageQueueTransaction transaction)
        {
            message.Id = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(this.folder, message.Id);
            new XElement(
                "Message",
                new XAttribute("Label", message.Label),
                message.ResponseQueue == null ? null : new XAttribute("ResponseQueue", message.ResponseQueue.path),
                new XElement("Body", message.Formatter.Write(message.Body))).Save(file + ".tmp");
            transaction.Pending.Add(file);
        }

        public void Close()
        {
        }

        /// <summary>
        /// The queue's messages, oldest first, left on the queue.
        /// </summary>
        public Message[] GetAllMessages()
        {
            return Array.ConvertAll(this.Files(), this.Read);
        }

        public Message ReceiveById(string id)
        {
            return this.Take(Path.Combine(this.folder, id + ".msg"));
        }

        /// <summary>
        /// Blocks until a message is there and takes the oldest.
        /// </summary>
        public Message Receive()
        {
            while (true)
            {
                string[] files = this.Files();
                if (files.Length > 0)
                    return this.Take(files[0]);
                Thread.Sleep(100);
            }
        }

        private static string Folder(string path)
        {
            string root = Environment.GetEnvironmentVariable("MSMQ_ROOT") ?? Path.Combine(Path.GetTempPath(), "msmq");
            return Path.Combine(root, path.Replace('\\', '/'));
        }

        private string[] Files()
        {
            string[] files = Directory.GetFiles(this.folder, "*.msg");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        private Message Take(string file)
        {
            Message message = this.Read(file);
            File.Delete(file);
            return message;
        }

        private Message Read(string file)
        {
            XElement element = XElement.Load(file);
            string responseQueue = (string)element.Attribute("ResponseQueue");
            return new Message
            {
                Id = Path.GetFileNameWithoutExtension(file),
                Label = (string)element.Attribute("Label"),
                ResponseQueue = responseQueue == null ? null : new MessageQueue(responseQueue),
                Body = this.Formatter?.Read((string)element.Element("Body")),
            };
        }
    }

    public class Message
    {
        public object Body { get; set; }

        public string Id { get; internal set; }

        public string Label { get; set; } = string.Empty;

        public MessageQueue ResponseQueue { get; set; }

        public XmlMessageFormatter Formatter { get; set; }
    }

    public class MessageQueueTransaction
    {
        internal readonly List<string> Pending = new List<string>();

        public void Begin()
        {
            this.Pending.Clear();
        }

        public void Commit()
        {
            foreach (string file in this.Pending)
                File.Move(file + ".tmp", file + ".msg");
            this.Pending.Clear();
        }
    }

    public class XmlMessageFormatter
    {
        private readonly Type[] targetTypes;

        public XmlMessageFormatter(Type[] targetTypes)
        {
            this.targetTypes = targetTypes;
        }

        internal string Write(object body)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(body.GetType()).Serialize(writer, body);
            return writer.ToString();
        }

        /// <summary>
        /// Reads the body back as the first target type that its XML fits.
        /// </summary>
        internal object Read(string xml)
        {
            foreach (Type type in this.targetTypes)
            {
                XmlSerializer serializer = new XmlSerializer(type);
                XmlReader reader = XmlReader.Create(new StringReader(xml));
                if (serializer.CanDeserialize(reader))
                    return serializer.Deserialize(reader);
            }
            throw new InvalidOperationException("The message body is none of the formatter's target types.");
        }
    }
}

/*
 * Carries one order's buyer names, item and identifier as a mutable object that
 * XmlMessageFormatter writes into and reads out of queue messages, using its parameterless
 * constructor and read-write properties.
 */
namespace Core
{
    using System;

    public class OrderInfo
    {
        private string firstName;
        private string lastName;
        private string buyWhat;
        private Guid orderID;

        public string FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }

        public string LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }

        public string BuyWhat
        {
            get { return this.buyWhat; }
            set { this.buyWhat = value; }
        }

        /// <summary>
        /// OrderService treats a reply whose OrderID is Guid.Empty as an unsuccessful order.
        /// </summary>
        public Guid OrderID
        {
            get { return this.orderID; }
            set { this.orderID = value; }
        }
    }
}

/*
 * Builds a sample order, prints its OrderID and FirstName, hands it to OrderService.PlaceOrder,
 * then prints both fields again so the values before and after the call can be compared.
 */
using System;
using Core;

namespace Consumer
{
    class Program
    {
        static void Main(string[] args)
        {
            // Called before any order is created or placed.
            Config.PrepareMSMQ();
           
            OrderInfo oInfo = new OrderInfo();
            oInfo.FirstName = "jane";
            oInfo.LastName = "doe";
            oInfo.BuyWhat = "Car";
                        
            //old values;
            Console.WriteLine("Old OrderID--->" + oInfo.OrderID);
            Console.WriteLine("Old FirstName--->" + oInfo.FirstName);
            
            OrderService ser = new OrderService();
            ser.PlaceOrder(oInfo);
            
            // These lines reread the same oInfo variable after PlaceOrder returns.
            Console.WriteLine("*******************************");
            Console.WriteLine("Processed OrderID--->" + oInfo.OrderID);
            Console.WriteLine("Processed FirstName--->" + oInfo.FirstName);
            Console.WriteLine("*******************************");
           
            // Waits for Enter so the console output stays visible.
            Console.ReadLine();
        }
    }
}

/*
 * Opens a LocalSocketClient and prints the project name. For each controller it reads the Value of
 * every item in one batched request and prints the results. It then prints the item, state,
 * message and close events it receives until standard input ends, and disposing the client ends
 * the run.
 */
using System;
using System.Linq;
using CaoSQLExternalTriggerDispatcher.LocalSocket;
using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;

namespace Client
{
    /// <summary>
    /// Example of LocalSocketClient: prints the running project's controllers, items and values,
    /// then the events it receives until its input closes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var client = new LocalSocketClient())
            {
                Console.WriteLine("Project: " + client.GetProjectName());
                foreach (var controller in client.GetControllerNames())
                {
                    var request = new GetValueRequestModel();
                    // Each controller gets a single request that carries all of its items, each
                    // asking for the property "Value". The results are printed by their own
                    // ItemName, so their order does not matter.
                    request.ItemList.AddRange(client.GetItemNames(controller).Select(x => new GetValueRequestItemModel(controller, x, "Value")));
                    foreach (var item in client.GetValue(request).ItemList)
                    {
                        Console.WriteLine("{0}\\{1} = {2}", controller, item.ItemName, item.IsSuccess ? item.Value : "(failed)");
                    }
                }
                client.OnChangeItem += (s, e) => Console.WriteLine("item changed: {0}\\{1}", e.ControllerName, e.ItemName);
                client.OnChangeState += (s, e) => Console.WriteLine("state: {0} {1}", e.ControllerName, e.State);
                client.OnMessage += (s, e) => Console.WriteLine("message {0} from {1}: {2}", e.Message.Number, e.Message.ControllerName, e.Message.Description);
                client.ConnectionClosed += (s, e) => Console.WriteLine("connection closed");
                // Blocks until ReadLine returns null at the end of input. The handlers registered
                // above print in the meantime, and leaving the loop disposes the client.
                while (Console.ReadLine() != null)
                {
                }
            }
        }
    }
}

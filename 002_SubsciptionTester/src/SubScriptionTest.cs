/*
 * A console client registers three subscribers with a message service at localhost:8080 and lists
 * them, then sends one fixed message per line of input until Q is typed. Each helper blocks on a
 * single request through the one shared HttpClient, turns a non-success status into an
 * HttpRequestException with EnsureSuccessStatusCode, and prints the result. Each helper catches
 * that exception and prints its text, so a failed request does not stop the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelleRo.Web.Demos.Model;
using System.Net.Http;

namespace SubsciptionTester
{
    class SubScriptionTest
    {
        /// <summary>
        /// Shared by every helper; the relative paths such as "api/Messages" resolve against the
        /// BaseAddress that Main assigns before the first request.
        /// </summary>
        static HttpClient client = new HttpClient();

        static void Main(string[] args)
        {
            bool flag = true;  
            string choice = String.Empty;

            // Must run before any helper is called, because the helpers pass only relative URIs.
            client.BaseAddress = new Uri("http://localhost:8080");

            VelleRo.Web.Demos.Model.Message newMessage = null;

            VelleRo.Web.Demos.Model.Subscriber subscriber = new VelleRo.Web.Demos.Model.Subscriber();
            // Read from the SubscriberIp app setting; if that key is absent, Ip is null and is
            // posted as null.
            subscriber.Ip = System.Configuration.ConfigurationManager.AppSettings["SubscriberIp"];
            subscriber.Port = 13000;
            subscriber.Username = "W5200";
            AddSubscriber(subscriber);

            VelleRo.Web.Demos.Model.Subscriber subscriber2 = new VelleRo.Web.Demos.Model.Subscriber();
            subscriber2.Ip = System.Configuration.ConfigurationManager.AppSettings["SubscriberIp"];
            subscriber2.Port = 13001;
            subscriber2.Username = "spinneret";
            AddSubscriber(subscriber2);

            VelleRo.Web.Demos.Model.Subscriber subscriber3 = new VelleRo.Web.Demos.Model.Subscriber();
            subscriber3.Ip = System.Configuration.ConfigurationManager.AppSettings["SubscriberIp"];
            // Posts the same port and username as the first subscriber, so the server's handling
            // of a repeat shows up in the printed status or error text.
            subscriber3.Port = 13000;
            subscriber3.Username = "W5200";
            AddSubscriber(subscriber3);

            ListAllSubscribers();
             
            // flag is never set to false, so the loop ends only through the return on Q.
            while (flag == true)
            {
                Console.WriteLine("Press Q to quit.  Press any key to send a default message.");
                choice = Console.ReadLine();
                // ToUpper makes the test case-insensitive: "q" and "Q" both quit, while any other
                // line, including an empty one, sends a message.
                if (choice.ToUpper() == "Q") {
                    return;
                }

                // A new message with fixed sender, recipient and text is built on each pass, and
                // the full message list is printed after it is posted.
                newMessage = new VelleRo.Web.Demos.Model.Message();
                newMessage.From = "spinneret";
                newMessage.To = "W5200";
                newMessage.Content = "Hi W5200 from Spinneret.";
                AddMessage(newMessage);
                ListAllMessages();
            }   
        }

        static void SendMessage(VelleRo.Web.Demos.Model.Message item)
        {
            try
            {
                // GetAwaiter().GetResult() waits synchronously and rethrows the original exception
                // rather than wrapping it in an AggregateException.
                HttpResponseMessage response = client.PostAsXmlAsync<VelleRo.Web.Demos.Model.Message>("api/Messages", item).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                Console.WriteLine("Status: {0}\nLocation: {1}", response.StatusCode, response.Headers.Location);
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static void ListAllMessages()
        {
            try
            {
                HttpResponseMessage response = client.GetAsync("api/Messages").GetAwaiter().GetResult();  // Blocking call!
                response.EnsureSuccessStatusCode();

                // Parse the response body. Blocking!
                var messages = response.Content.ReadAsAsync<IEnumerable<VelleRo.Web.Demos.Model.Message>>().Result;

                Console.WriteLine("Message List");
                foreach (var m in messages)
                {
                    Console.WriteLine("{0} {1} {2} ({3})", m.Id, m.From, m.To, m.Content);
                }

                // Count() enumerates the sequence a second time; an empty list prints the header
                // followed by this notice.
                if (messages.Count() == 0)
                    Console.WriteLine("Message buffer is empty");
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static void AddMessage(VelleRo.Web.Demos.Model.Message item)
        {
            try
            {
                HttpResponseMessage response = client.PostAsXmlAsync<VelleRo.Web.Demos.Model.Message>("api/Messages", item).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                // Location prints as empty when the response carries no Location header.
                Console.WriteLine("Status: {0}\nLocation: {1}", response.StatusCode, response.Headers.Location);

            }
            catch (HttpRequestException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static void ListAllSubscribers()
        {
            try
            {
                HttpResponseMessage response = client.GetAsync("api/Subscribers").GetAwaiter().GetResult();  // Blocking call!
                response.EnsureSuccessStatusCode();

                // Parse the response body. Blocking!
                var subscribers = response.Content.ReadAsAsync<IEnumerable<VelleRo.Web.Demos.Model.Subscriber>>().Result;

                Console.WriteLine("Subscriber List");
                foreach (var s in subscribers)
                {
                    Console.WriteLine("{0} {1} {2} ({3})", s.Id, s.Username, s.Ip, s.Port);
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static void AddSubscriber(VelleRo.Web.Demos.Model.Subscriber item)
        {
            try
            {
                // The subscriber is serialized as XML in the request body, the same way messages
                // are posted.
                HttpResponseMessage response = client.PostAsXmlAsync<VelleRo.Web.Demos.Model.Subscriber>("api/Subscribers", item).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                Console.WriteLine("Status: {0}\nLocation: {1}", response.StatusCode, response.Headers.Location);

            }
            catch (HttpRequestException e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

}

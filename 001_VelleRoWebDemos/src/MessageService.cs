/*
 * Console entry point that self-hosts the Web API on localhost port 8080 and keeps it running
 * until Enter is pressed.
 */
using System;
using System.Web.Http;
using System.Web.Http.SelfHost;
using VelleRo.Web.Demos.Model;
namespace VelleRo.Web.Demos
{
    class MessageService
    {
        static void Main(string[] args)
        {
            var config = new HttpSelfHostConfiguration("http://localhost:8080");
            // Mono's self-host stalls on chunked bodies while too many receives are pending.
            config.MaxConcurrentRequests = 8;

            // The name must equal the one the controllers pass to Url.Link; because id is
            // optional, api/messages maps to GetAllMessages and api/messages/3 to GetMessage(3).
            config.Routes.MapHttpRoute(
               "Default API", "api/{controller}/{id}",
                new { id = RouteParameter.Optional });

            Console.WriteLine("Spin Message Service started on {0}", config.BaseAddress);

            using (HttpSelfHostServer server = new HttpSelfHostServer(config))
            {
                // Blocks until the server is listening; leaving the using block stops it.
                server.OpenAsync().Wait();
                Console.WriteLine("Press Enter to quit.");
                Console.ReadLine();
            }
        }
    }
}

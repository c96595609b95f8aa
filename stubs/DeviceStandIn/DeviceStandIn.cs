// Stand-in for a device that receives messages (W5200 board, Spinneret): the real ones are hardware.
// Listens on 127.0.0.1 at the port given as argument, prints each POST body and answers 200, until Enter.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace DeviceStandIn
{
    class DeviceStandIn
    {
        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("Device stand-in listening on http://127.0.0.1:{0}/. Press Enter to quit.", args[0]);
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        Console.WriteLine(reader.ReadToEnd().TrimEnd());
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            Console.ReadLine();
        }
    }
}

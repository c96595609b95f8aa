/*
 * End-to-end tests that launch the service executable under mono, drive its REST endpoints through
 * HttpClient, and check that a posted message is forwarded as an HTTP POST to the recipient's
 * registered IP and port. WithService owns each service process: it reads the two startup lines,
 * runs the test body, then sends Enter and waits for exit. Device opens a listener on a
 * subscriber's port and completes with the body of the first request it gets. Each service test
 * starts a new process, so ids begin at 1 every time. The last test calls the repositories
 * directly, in process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using VelleRo.Web.Demos.Model;
using Xunit;

namespace VelleRo.Web.Demos.Tests
{
    // One class, so that the tests that start the service on port 8080 run one after another.
    public class ServiceTests
    {
        /// <summary>
        /// Starts an executable from the test output directory under mono, with all three standard
        /// streams redirected so tests can feed input and read output.
        /// </summary>
        static Process Run(string exe)
        {
            return Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
        }

        static void WithService(Action<HttpClient> job)
        {
            Process service = Run("VelleRo.Web.Demos.exe");
            try
            {
                Assert.Equal("Spin Message Service started on http://localhost:8080/", service.StandardOutput.ReadLine());
                // Blocks until the service prints its second line or closes its output; null means
                // the output ended without it.
                string started = service.StandardOutput.ReadLine();
                if (started == null)
                {
                    // Mono's self-host now and then fails its open with this race: start the service again.
                    Assert.Contains("HttpSelfHostServer.BeginAcceptChannel", service.StandardError.ReadToEnd());
                    // Each failed start is retried by a new call, with no cap on attempts, and
                    // this call's finally still kills the failed process.
                    WithService(job);
                    return;
                }
                Assert.Equal("Press Enter to quit.", started);
                // The base address matches the announced URL, so the relative "api/..." paths
                // resolve against it.
                using (var client = new HttpClient { BaseAddress = new Uri("http://localhost:8080") })
                {
                    job(client);
                }
                // The empty line is the Enter the service waits for; the 10-second limit turns a
                // hang into a failed assertion.
                service.StandardInput.WriteLine();
                Assert.True(service.WaitForExit(10000));
            }
            finally
            {
                // Runs when an assertion threw before shutdown, so port 8080 is freed for the next
                // test.
                if (!service.HasExited) service.Kill();
            }
        }

        // Plays the W5200 device at 127.0.0.1:13000: answers one POST and hands on its body.
        static Task<string> Device(HttpListener listener)
        {
            listener.Prefixes.Add("http://127.0.0.1:13000/");
            listener.Start();
            // Accepts exactly one request; the continuation reads the whole body and closes the
            // response, which answers with the default status 200.
            return listener.GetContextAsync().ContinueWith(t =>
            {
                string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                t.Result.Response.Close();
                return body;
            });
        }

        static T Get<T>(HttpClient client, string uri)
        {
            // Blocks on both the response and its deserialization; ReadAsAsync picks the formatter
            // from the response content type.
            return client.GetAsync(uri).Result.Content.ReadAsAsync<T>().Result;
        }

        static Subscriber NewSubscriber(string username, int port)
        {
            // Loopback address, so deliveries reach listeners opened by these tests.
            return new Subscriber { Username = username, Ip = "127.0.0.1", Port = port };
        }

        [Fact]
        public void SubscribersAreRegisteredListedAndDeleted()
        {
            WithService(client =>
            {
                HttpResponseMessage created = client.PostAsXmlAsync("api/Subscribers", NewSubscriber("W5200", 13000)).Result;
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                // The Location header is the base address plus the new id.
                Assert.Equal("http://localhost:8080/api/Subscribers/1", created.Headers.Location.ToString());
                client.PostAsJsonAsync("api/Subscribers", NewSubscriber("spinneret", 13001)).Wait();
                // Registers W5200 a second time; the next assertion shows the list still holds
                // only ids 1 and 2.
                client.PostAsXmlAsync("api/Subscribers", NewSubscriber("W5200", 13000)).Wait();

                Assert.Equal(new[] { "1 W5200", "2 spinneret" }, Get<Subscriber[]>(client, "api/Subscribers").Select(s => s.Id + " " + s.Username));
                Assert.Equal("spinneret", Get<Subscriber>(client, "api/Subscribers/2").Username);
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("api/Subscribers/9").Result.StatusCode);
                // Deleting an existing id answers 204; repeating it answers 404.
                Assert.Equal(HttpStatusCode.NoContent, client.DeleteAsync("api/Subscribers/1").Result.StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, client.DeleteAsync("api/Subscribers/1").Result.StatusCode);
                // Only the subscriber with id 2 is left.
                Assert.Single(Get<Subscriber[]>(client, "api/Subscribers"));
            });
        }

        [Fact]
        public void MessagesAreStoredAndDeliveredToTheDevice()
        {
            WithService(client =>
            {
                client.PostAsXmlAsync("api/Subscribers", NewSubscriber("W5200", 13000)).Wait();
                client.PostAsXmlAsync("api/Subscribers", NewSubscriber("spinneret", 13001)).Wait();
                using (var listener = new HttpListener())
                {
                    // The listener is started before the message is posted, so the delivery is not
                    // refused.
                    Task<string> received = Device(listener);
                    HttpResponseMessage created = client.PostAsXmlAsync("api/Messages", new Message { From = "spinneret", To = "W5200", Content = "Hi" }).Result;
                    Assert.Equal("http://localhost:8080/api/Messages/1", created.Headers.Location.ToString());
                    Assert.True(received.Wait(10000));
                    // The body is "from=", the sender, "+content=", the text, and a newline: here
                    // "spinneret" and "Hi".
                    Assert.Equal("from=spinneret+content=Hi\n", received.Result);
                }
                // To an unknown user, and to a device that does not answer: stored all the same.
                Assert.Equal(HttpStatusCode.Created, client.PostAsJsonAsync("api/Messages", new Message { From = "W5200", To = "nobody" }).Result.StatusCode);
                // Nothing listens on spinneret's port 13001, yet the message is still created.
                Assert.Equal(HttpStatusCode.Created, client.PostAsJsonAsync("api/Messages", new Message { From = "W5200", To = "spinneret" }).Result.StatusCode);

                // Ids are given in posting order across all three messages.
                Assert.Equal(new[] { 1, 2, 3 }, Get<Message[]>(client, "api/Messages").Select(m => m.Id));
                Assert.Equal("nobody", Get<Message>(client, "api/Messages/2").To);
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("api/Messages/9").Result.StatusCode);
                Assert.Equal(HttpStatusCode.NoContent, client.DeleteAsync("api/Messages/1").Result.StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, client.DeleteAsync("api/Messages/1").Result.StatusCode);
            });
        }

        [Fact]
        public void TesterRegistersListsAndSendsTheDefaultMessage()
        {
            // Without the service, the tester prints each failure and goes on until Q.
            Process alone = Run("SubsciptionTester.exe");
            // An empty line, then Q; the output is drained in full before waiting, so the tester
            // cannot block on a full pipe.
            alone.StandardInput.Write("\nQ\n");
            alone.StandardOutput.ReadToEnd();
            Assert.True(alone.WaitForExit(10000));
            // The tester exits with 0 even though none of its requests reached a service.
            Assert.Equal(0, alone.ExitCode);

            WithService(client =>
            {
                using (var listener = new HttpListener())
                {
                    Task<string> received = Device(listener);
                    Process tester = Run("SubsciptionTester.exe");
                    tester.StandardInput.Write("\nQ\n");
                    // Split on '\n' so each printed line can be matched exactly.
                    string[] output = tester.StandardOutput.ReadToEnd().Split('\n');
                    Assert.True(tester.WaitForExit(10000));

                    Assert.Equal(4, output.Count(l => l == "Status: Created"));
                    // Each subscriber is printed as id, username, IP, then the port in
                    // parentheses.
                    Assert.Single(output, "1 W5200 127.0.0.1 (13000)");
                    Assert.Single(output, "2 spinneret 127.0.0.1 (13001)");
                    // The line right after the "Message List" heading is the first message: id,
                    // sender, recipient, then the content in parentheses.
                    Assert.Equal("1 spinneret W5200 (Hi W5200 from Spinneret.)", output[Array.IndexOf(output, "Message List") + 1]);
                    Assert.True(received.Wait(10000));
                    Assert.Equal("from=spinneret+content=Hi W5200 from Spinneret.\n", received.Result);
                }
            });
        }

        [Fact]
        public void RepositoriesFindUpdateAndRemoveByUsername()
        {
            // Works on a repository directly, without a service process.
            var subscribers = new SubscriberRepository();
            Subscriber added = subscribers.Add(NewSubscriber("repo-user", 13000));
            // Find returns the very instance that was stored, not an equal copy.
            Assert.Same(added, subscribers.Find("repo-user"));
            // Update matches on Id and reports true when that id exists; the next line shows the
            // new port stored.
            Assert.True(subscribers.Update(new Subscriber { Id = added.Id, Username = "repo-user", Port = 13001 }));
            Assert.Equal(13001, subscribers.Get(added.Id).Port);
            // An unknown id reports false, and the following Find shows nothing was added.
            Assert.False(subscribers.Update(new Subscriber { Id = 999, Username = "repo-other" }));
            Assert.Null(subscribers.Find("repo-other"));
            subscribers.RemoveUsername("repo-user");
            Assert.Null(subscribers.Find("repo-user"));

            var messages = new MessageRepository();
            messages.Add(new Message { From = "repo-user", To = "nobody" });
            Message kept = messages.Add(new Message { From = "repo-other", To = "nobody" });
            // Removes the message sent by that username and keeps the one from the other user.
            messages.RemoveUsername("repo-user");
            Assert.Equal(new[] { kept }, messages.GetAll());
        }
    }
}

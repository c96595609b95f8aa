/*
 * Holds one registered user: its id, username, and the IP and port where its messages are posted.
 */
namespace VelleRo.Web.Demos.Model
{
    public class Subscriber
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
    }
}

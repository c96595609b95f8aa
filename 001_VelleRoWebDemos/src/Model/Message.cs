/*
 * Holds one stored message: its id, the sender and recipient usernames, and the text.
 */
namespace VelleRo.Web.Demos.Model
{
    public class Message
    {
        public int Id { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Content { get; set; }
    }
}

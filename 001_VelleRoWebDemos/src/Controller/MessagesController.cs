/*
 * Exposes the message store over HTTP (list, fetch by id, create and delete), backed by one static
 * MessageRepository that every request shares, so messages live only as long as the process.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using VelleRo.Web.Demos.Model;

namespace VelleRo.Web.Demos.Controller
{
    public class MessagesController : ApiController
    {
        static readonly IMessageRepository repository = new MessageRepository();

        public IEnumerable<Message> GetAllMessages()
        {
            return repository.GetAll();
        }

        public Message GetMessage(int id)
        {
            Message item = repository.Get(id);
            if (item == null)
            {
                // Get returns null for an unknown id, and this turns it into a 404 instead of an
                // empty body.
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return item;
        }

        public HttpResponseMessage PostMessage(Message item)
        {
            item = repository.Add(item);
            var response = Request.CreateResponse<Message>(HttpStatusCode.Created, item);

            // The route name must match the one registered in Main; the link ends in the newly
            // assigned Id.
            string uri = Url.Link("Default API", new { id = item.Id });

            response.Headers.Location = new Uri(uri);
            return response;
        }

        public void DeleteMessage(int id)
        {
            // Checked first so an unknown id gives 404, because Remove on its own would silently
            // do nothing.
            Message item = repository.Get(id);
            if (item == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            repository.Remove(id);
        }
    }    
}

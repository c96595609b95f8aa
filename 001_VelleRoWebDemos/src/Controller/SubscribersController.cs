/*
 * Offers the same HTTP operations for subscribers: list, fetch, register and delete. They all use
 * one static SubscriberRepository, which works on the singleton list the message sender reads, so
 * a user registered here becomes reachable for message delivery.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using VelleRo.Web.Demos.Model;

namespace VelleRo.Web.Demos.Controller
{
    public class SubscribersController : ApiController
    {
        static readonly ISubscriberRepository repository = new SubscriberRepository();

        public IEnumerable<Subscriber> GetAllSubscribers()
        {
            return repository.GetAll();
        }

        public Subscriber GetSubscriber(int id)
        {
            Subscriber item = repository.Get(id);
            if (item == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return item;
        }

        public HttpResponseMessage PostSubscriber(Subscriber item)
        {
            // Add does not duplicate a username that is already registered; it returns the
            // existing entry, so this still answers 201 with the old Id in Location.
            item = repository.Add(item);
            var response = Request.CreateResponse<Subscriber>(HttpStatusCode.Created, item);

            string uri = Url.Link("Default API", new { id = item.Id });

            response.Headers.Location = new Uri(uri);
            return response;
        }

        public void DeleteSubscriber(int id)
        {
            Subscriber item = repository.Get(id);
            if (item == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            repository.Remove(id);
        }
    }    
}

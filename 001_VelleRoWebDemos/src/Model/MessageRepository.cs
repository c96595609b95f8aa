/*
 * Keeps messages in an in-memory list and forwards each added message to its recipient. Add
 * assigns the next id and stores the message. It then finds the subscriber whose Username equals
 * the message's To in the shared singleton list and, if there is one, POSTs the sender and content
 * to that subscriber's Ip and Port. Delivery errors are caught and reduced to a string, so an
 * unreachable recipient never makes Add fail.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Text;

namespace VelleRo.Web.Demos.Model
{
    public class MessageRepository : IMessageRepository
    {
        private List<Message> messages = new List<Message>();
        /// <summary>
        /// Next id to hand out; it starts at 1 and only grows, so ids of removed messages are not
        /// reused.
        /// </summary>
        private int identity = 1;

        public Message Get(int id)
        {
            return messages.Find(m => m.Id == id);
        }

        public IEnumerable<Message> GetAll()
        {
            return messages;
        }

        public Message Add(Message item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("subscriber item");
            }
            lock (messages)
            {
                // Incremented under the lock so concurrent adds get distinct ids, for example 1
                // and then 2.
                item.Id = identity++;
                messages.Add(item);
            }
            // Runs after the lock is released, so a slow POST does not hold up other adds.
            Send(item);
            return item;
        }

        public void Remove(int id)
        {
            messages.RemoveAll(m => m.Id == id);
        }

        public void RemoveUsername(string username)
        {
            messages.RemoveAll(m => m.From == username);
        }

        private void Send(Message item)
        {
            var subscribers = SubscriberSingleton.Instance.Subscribers;
            String httpResult = String.Empty;
            Subscriber s = subscribers.Find(sub => sub.Username == item.To);
            
            // If no subscriber has that username, the message stays stored but nothing is sent.
            if(s != null )
            {
                httpResult = HttpPostRequest(item, s);
            }
        }

        private string HttpPostRequest(Message message, Subscriber subscriber)
        {
            
            Stream dataStream = null;
            WebResponse response = null;
            String responseDescription = String.Empty;
            try
            {
                string URI = string.Format("http://{0}:{1}", subscriber.Ip, subscriber.Port.ToString());
                WebRequest request = WebRequest.Create(URI);
                request.Method = "POST";

                // Create POST data and convert it to a byte array.
                string postData = String.Format("from={0}+content={1}\n", message.From, message.Content);

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                request.ContentType = "application/x-www-form-urlencoded";
                
                // This is the byte count of the UTF-8 body, not its character count; any non-ASCII
                // content makes the two differ.
                request.ContentLength = byteArray.Length;

                // Get the request stream.
                dataStream = request.GetRequestStream();

                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.
                dataStream.Close();

                // Get the response.
                response = request.GetResponse();

                // Status text of the subscriber's reply, for example OK.
                responseDescription = ((HttpWebResponse)response).StatusDescription;

                response.Close();
            }
            catch (Exception ex)
            {  
                // Any failure, including a non-success status raised as WebException, becomes the
                // returned text instead of propagating; closing the error response releases its
                // connection.
                responseDescription = ex.Message;
                (ex as WebException)?.Response?.Close();
            }
            return responseDescription;
        }
    }
}

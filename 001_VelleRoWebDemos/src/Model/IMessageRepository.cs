/*
 * Storage contract for messages; callers treat a null result from Get as not found.
 */
using System.Collections.Generic;

namespace VelleRo.Web.Demos.Model
{
    public interface IMessageRepository
    {
        Message Get(int id);
        IEnumerable<Message> GetAll();
        Message Add(Message item);
        void Remove(int id);
        void RemoveUsername(string username);
    }
}

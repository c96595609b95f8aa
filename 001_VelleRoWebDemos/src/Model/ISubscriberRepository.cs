/*
 * Storage contract for subscribers, which are looked up by numeric id or by username; Update
 * reports whether a matching id existed.
 */
using System.Collections.Generic;

namespace VelleRo.Web.Demos.Model
{
    public interface ISubscriberRepository
    {
        IEnumerable<Subscriber> GetAll();
        Subscriber Get(int id);
        Subscriber Find(string username);
        Subscriber Add(Subscriber item);
        void Remove(int id);
        void RemoveUsername(string username);
        bool Update(Subscriber item);
    }
}

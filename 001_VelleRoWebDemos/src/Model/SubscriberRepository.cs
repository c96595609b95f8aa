/*
 * In-memory subscriber store that operates directly on the singleton's list, so the subscribers
 * added here are the ones MessageRepository delivers to. Add keeps usernames unique by returning
 * the existing entry instead of inserting a duplicate.
 */
using System.Collections.Generic;
using System;

namespace VelleRo.Web.Demos.Model
{
    public class SubscriberRepository : ISubscriberRepository
    {
        /// <summary>
        /// Stores the list reference read at construction, so changes here act on the shared list
        /// itself.
        /// </summary>
        private List<Subscriber> subscribers = SubscriberSingleton.Instance.Subscribers;
        private int identity = 1;

        public IEnumerable<Subscriber> GetAll()
        {
            return subscribers;
        }

        public Subscriber Get(int id)
        {
            return subscribers.Find(s => s.Id==id);
        }

        public Subscriber Find(string username)
        {
            return subscribers.Find(s => s.Username == username);
        }

        public Subscriber Add(Subscriber item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("subscriber item");
            }
            lock (subscribers)
            {
                // The lookup and the insert share the lock, so two concurrent adds of the same
                // username cannot both pass this check.
                if (Find(item.Username) == null)
                {
                    item.Id = identity++;
                    subscribers.Add(item);
                    return item;
                } else {
                    // The incoming item is not stored; the caller gets the entry that was
                    // registered first.
                    return Find(item.Username);
                }
            }
           
        }
        public void Remove(int id)
        {
            subscribers.RemoveAll(s => s.Id == id);
        }

        public void RemoveUsername(string username)
        {
            subscribers.RemoveAll(s => s.Username == username);
        }

        public bool Update(Subscriber item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("subscriber item");
            }
            int index = subscribers.FindIndex(p => p.Id == item.Id);
            if (index == -1)
            {
                return false;
            }
            // The replacing entry is appended, so it moves to the end and GetAll order changes
            // after an update.
            subscribers.RemoveAt(index);
            subscribers.Add(item);
            return true;
        }
    }
}

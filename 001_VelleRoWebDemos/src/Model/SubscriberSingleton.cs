/*
 * Holds the single process-wide subscriber list, created eagerly on first use of the class, so
 * both repositories see the same entries.
 */
using System.Collections.Generic;

namespace VelleRo.Web.Demos.Model
{
    public sealed class SubscriberSingleton
    {
        private static readonly SubscriberSingleton instance = 
            new SubscriberSingleton();

        private List<Subscriber> subscribers;

        public List<Subscriber> Subscribers 
        {
            // SubscriberRepository keeps the reference it read when it was created, so a list
            // assigned here reaches MessageRepository's lookups but not that repository.
            set { subscribers = value; } 
            get { return subscribers; }
        }

        public static SubscriberSingleton Instance
        {
            get { return instance;  }
        }
        
        private SubscriberSingleton()
        {
            Subscribers = new List<Subscriber>();
        }

    }
}

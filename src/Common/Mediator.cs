/*
 * Routes notifications by topic through one shared instance: Register appends a callback to that
 * topic's list, and NotifyColleagues calls each callback on the list with the same argument. Both
 * lock the same dictionary.
 */
using System;
using System.Collections.Generic;

namespace FENROZA.Common.Utility.Mediator
{
    public enum MediatorTopic
    {
        WriteStatus,
        VisualizerSearchCompleted,
        MessageViewerClear
    }

    /// <summary>
    /// Passes notifications from the back end to the colleagues that registered for a topic.
    /// </summary>
    public sealed class Mediator
    {
        private static readonly Mediator _instance = new Mediator();
        /// <summary>
        /// A callback registered twice is kept twice and so is called twice per notification.
        /// </summary>
        private readonly Dictionary<MediatorTopic, List<Action<object>>> _colleagues = new Dictionary<MediatorTopic, List<Action<object>>>();

        public static Mediator Instance
        {
            get
            {
                return _instance;
            }
        }

        public void Register(MediatorTopic topic, Action<object> callback)
        {
            lock (_colleagues)
            {
                if (!_colleagues.ContainsKey(topic))
                {
                    _colleagues.Add(topic, new List<Action<object>>());
                }
                _colleagues[topic].Add(callback);
            }
        }

        /// <summary>
        /// Each colleague is called on the caller's thread, in the order they registered.
        /// </summary>
        public void NotifyColleagues(MediatorTopic topic, object args)
        {
            List<Action<object>> callbacks;
            lock (_colleagues)
            {
                if (!_colleagues.ContainsKey(topic))
                {
                    return;
                }
                // Callbacks run on a copy, outside the lock, so one may call Register without
                // altering the list being enumerated; a callback added that way is first called on
                // the next notification.
                callbacks = new List<Action<object>>(_colleagues[topic]);
            }
            foreach (Action<object> callback in callbacks)
            {
                callback(args);
            }
        }
    }
}

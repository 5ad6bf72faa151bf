using System;
using System.ComponentModel;

namespace Alletor.Tools
{
    internal static class EventNotifier
    {
        /// <summary>
        /// Calls each subscriber of the event; one that is a control of another thread (e.g. a
        /// view told from the thumbnail thread) is called on its own thread, without waiting.
        /// </summary>
        internal static void UpdateSubscribers(Delegate eventHandler, EventArgs e, object sender)
        {
            foreach (Delegate subscriber in eventHandler.GetInvocationList())
            {
                ISynchronizeInvoke target = subscriber.Target as ISynchronizeInvoke;
                if (target != null && target.InvokeRequired)
                    target.BeginInvoke(subscriber, new object[] { sender, e });
                else
                    subscriber.DynamicInvoke(sender, e);
            }
        }
    }
}

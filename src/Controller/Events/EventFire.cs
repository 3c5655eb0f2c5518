using System;
using System.Threading;

namespace BelveVo.Controller.Events
{
    /// <summary>
    /// Raises an event when it has subscribers; FireAsync hands the call to the thread pool.
    /// </summary>
    public static class EventFire
    {
        public static void Fire(object sender, EventHandler handler)
        {
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        public static void FireAsync<T>(object sender, T args, EventHandler<T> handler) where T : EventArgs
        {
            if (handler != null)
                ThreadPool.QueueUserWorkItem(state => handler(sender, args));
        }

        public static void FireBinary(object sender, byte[] data, EventHandler<BinaryEventArgs> handler)
        {
            if (handler != null)
                handler(sender, new BinaryEventArgs(data));
        }
    }
}

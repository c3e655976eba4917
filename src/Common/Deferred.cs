using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Отложенный результат. Only the first outcome counts; an outcome that comes before
    /// AddCallback is delivered when the callbacks are added. Callbacks run on the thread that
    /// completes the deferred. Timeout (ms) is counted down by whoever holds it pending.
    /// </summary>
    public abstract class AbstractDeferred
    {
        public int Timeout = 60000;
        public string Info;

        internal object result;
        internal Exception error;
        private bool done;
        private Action callback;
        private Action<Exception> errback;
        private ManualResetEvent doneEvent = new ManualResetEvent(false);

        public void Error(Exception exception)
        {
            Complete(null, exception);
        }

        /// <summary>
        /// Returns once an outcome, a result or an error, has come.
        /// </summary>
        public void Wait()
        {
            doneEvent.WaitOne();
        }

        internal void Complete(object value, Exception exception)
        {
            bool deliver;
            lock (doneEvent)
            {
                if (done)
                {
                    return;
                }
                done = true;
                result = value;
                error = exception;
                deliver = callback != null;
            }
            doneEvent.Set();
            if (deliver)
            {
                Deliver();
            }
        }

        /// <summary>
        /// Whichever comes second, the outcome or the callbacks, delivers.
        /// </summary>
        protected void SetCallbacks(Action callback, Action<Exception> errback)
        {
            bool deliver;
            lock (doneEvent)
            {
                this.callback = callback;
                this.errback = errback;
                deliver = done;
            }
            if (deliver)
            {
                Deliver();
            }
        }

        private void Deliver()
        {
            if (error != null)
            {
                errback(error);
            }
            else
            {
                callback();
            }
        }
    }

    public class Deferred : AbstractDeferred
    {
        public void Fire()
        {
            Complete(null, null);
        }

        public void AddCallback(Action callback, Action<Exception> errback)
        {
            SetCallbacks(callback, errback);
        }
    }

    public class Deferred<T> : AbstractDeferred
    {
        public void Fire(T value)
        {
            Complete(value, null);
        }

        public void AddCallback(Action<T> callback, Action<Exception> errback)
        {
            SetCallbacks(() => callback((T)result), errback);
        }
    }
}

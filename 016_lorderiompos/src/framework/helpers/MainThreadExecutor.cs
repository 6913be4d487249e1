using System;
using System.Threading;
using System.Windows.Forms;

namespace lorderio.mpos.framework.helpers
{
    /// <summary>
    /// Helper class that executes methods with the blocking keyword in the main thread.
    /// </summary>
    public class MainThreadExecutor
    {
        static MainThreadExecutor _instance;

        /// <summary>
        /// Lazy creation with no lock, so two threads at once can each create an instance.
        /// </summary>
        private static MainThreadExecutor getInstance()
        {
            if (_instance == null)
                _instance = new MainThreadExecutor();

            return _instance;
        }

        /// <summary>
        /// Executes task in main thread
        /// </summary>
        /// <param name="callback"></param>
        public void runSync(Action callback)
        {
            // Runs on the caller's thread. Nothing is marshalled here.
            callback();
        }

        /// <summary>
        /// Executes task in main thread
        /// </summary>
        /// <param name="callback"></param>
        public static void RunAsync(Action callback)
        {
            // Each call waits on its own event, so calls overlapping from several threads do not
            // interfere.
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            // Without an active form, the first open form is used; with no open form, the callback
            // is skipped silently.
            Form form = Form.ActiveForm ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
            if (form != null)
            {
                form.BeginInvoke(new MethodInvoker(delegate ()
                {
                    callback();
                    autoEvent.Set();
                }));

                // Blocks until the UI thread has run the callback. Calling this from the UI thread
                // itself deadlocks.
                autoEvent.WaitOne();
            }
        }

        /// <summary>
        /// Executes task in main thread
        /// </summary>
        /// <param name="callback"></param>
        public static async void Run(Action callback)
        {
            // Runs synchronously on the caller's thread. async void means callers cannot await it
            // or catch its exceptions.
            callback();
        }
    }
}

using System;
using System.Threading;

namespace BrariVan.Utility.Threading
{
    public interface IThreadable
    {
        void Run(ThreadWorker worker);
    }

    public class ThreadFinishedEventArgs : EventArgs
    {
        public ThreadFinishedEventArgs(ThreadWorker worker)
        {
            Worker = worker;
        }

        public ThreadWorker Worker { get; private set; }
    }

    /// <summary>
    /// Runs an <see cref="IThreadable"/> on a thread of its own or on the thread pool, and raises
    /// <see cref="WorkerThreadFinishedEvent"/> once its Run has ended.
    /// </summary>
    public class ThreadWorker
    {
        private readonly string _name;
        private readonly IThreadable _threadable;
        private volatile bool _isAbortRequested;

        public ThreadWorker(string name, IThreadable threadable)
        {
            _name = name;
            _threadable = threadable;
        }

        public event EventHandler<ThreadFinishedEventArgs> WorkerThreadFinishedEvent;

        public bool IsAbortRequested
        {
            get { return _isAbortRequested; }
        }

        /// <summary>
        /// What Run threw, else null.
        /// </summary>
        public Exception Error { get; private set; }

        public void StartThread()
        {
            Thread thread = new Thread(Execute);
            thread.Name = _name;
            thread.IsBackground = true;
            thread.Start();
        }

        public void StartPooledThread()
        {
            ThreadPool.QueueUserWorkItem(state => Execute());
        }

        /// <summary>
        /// Asks the running IThreadable to stop; it checks IsAbortRequested and calls AbortExecution.
        /// </summary>
        public void Abort()
        {
            _isAbortRequested = true;
        }

        /// <summary>
        /// Called on the worker's thread: ends the run there.
        /// </summary>
        public void AbortExecution()
        {
            Thread.CurrentThread.Abort();
        }

        private void Execute()
        {
            try
            {
                _threadable.Run(this);
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception e)
            {
                Error = e;
            }
            finally
            {
                EventHandler<ThreadFinishedEventArgs> finished = WorkerThreadFinishedEvent;
                if (finished != null) finished(this, new ThreadFinishedEventArgs(this));
            }
        }
    }
}

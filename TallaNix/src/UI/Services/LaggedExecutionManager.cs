/*
 * Debounces an action: every OrderExecution restarts a 200 ms quiet period, and a single worker
 * thread runs the action once that period passes, checking every 50 ms.
 */
using System;
using System.Threading;

namespace TallaNix.UI.Services
{
    public class LaggedExecutionManager : IDisposable
    {
        private readonly Action _action;
        protected readonly object LockThis = new object();
        private Thread _thread;
        private DateTime _orderTime;
        private volatile bool _startFlag;
        private volatile bool _stopFlag;

        public LaggedExecutionManager(Action action)
        {
            this._action = action;
        }

        /// <summary>
        /// Only an order made while no worker is pending starts a thread; later orders just move
        /// _orderTime. Example: orders at 0 and 150 ms give one run, at about 400 ms.
        /// </summary>
        public void OrderExecution()
        {
            lock (LockThis)
            {
                this._orderTime = DateTime.Now;
                if (!this._startFlag)
                {
                    this._startFlag = true;
                    this._thread = new Thread(ThreadStartMethod);
                    this._thread.Start();
                }
            }
        }
        private void ThreadStartMethod()
        {
            try
            {
                // If less than .2 sec then Action will not executes and flag can be ideally reseted.
                while (true)
                {
                    if (!this._stopFlag)
                        Thread.Sleep(50);
                    lock (LockThis)
                    {
                        // The action runs on the worker while LockThis is held, so an order made
                        // during the run waits and then starts a new worker. Once Dispose sets
                        // _stopFlag, a pending action runs at once.
                        if ((DateTime.Now.Subtract(this._orderTime)).TotalMilliseconds > 200 || this._stopFlag)
                        {
                            this._action();
                            this._startFlag = false;
                            break;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                // A failed action ends the worker too, so a later order starts a fresh one.
                lock (LockThis)
                    this._startFlag = false;
            }
        }
        /// <summary>
        /// Waits at most 100 ms for the worker, then drops the reference.
        /// </summary>
        public void Dispose()
        {
            this._stopFlag = true;
            if (this._thread != null)
            {
                if (_thread.IsAlive)
                    this._thread.Join(100);
                this._thread = null;
            }
        }
    }
}

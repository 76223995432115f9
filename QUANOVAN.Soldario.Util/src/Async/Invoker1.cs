/*
 * Runs a caller-supplied operation on given data, either inline or through the delegate's
 * BeginInvoke on a pool thread, and then calls the success callback unless the operation set its
 * cancel flag. Start sets the busy flag and rejects a second start while it is set.
 * FinalizeOperation clears the flag and passes non-null data to the ClearData hook, on every path
 * that ends a run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace QUANOVAN.Soldario.Util.Async
{
    public class Invoker1<TData> where TData : class
    {
        /// <summary>
        /// Set once in the constructor: true sends each Start through BeginInvoke, false runs the
        /// operation on the calling thread.
        /// </summary>
        private bool _async;
        private readonly OperationAction<TData> _targetMethod;
        private Action<TData> _successCallback;
        /// <summary>
        /// Set by Start and cleared only by FinalizeOperation; in async mode it stays true after
        /// Start returns, until the callback finishes.
        /// </summary>
        private bool _inAction;
        private bool _success;

        public Invoker1(bool async,
                           OperationAction<TData> targetMethod,
                           Action<TData> successCallback)
        {
            _async = async;
            _targetMethod = targetMethod;
            _successCallback = successCallback;
        }

        public bool InAction => _inAction;

        public void Abort()
        {
        }

        public void Start(TData data)
        {
            if (_inAction)
            {
                throw new GeneralException("Operation is active");
            }
            _success = false;
            _inAction = true;
            try
            {
                var targetMethod = GetTargetMethod();
                // The operation may set this to true to skip the success callback; starting at
                // false means a normal return counts as success.
                var cancel = false;
                if (!_async)
                {
                    targetMethod(data, ref cancel);
                    if (!cancel)
                    {
                        _success = true;
                        if (_successCallback != null)
                        {
                            _successCallback(data);
                        }
                    }
                    // Runs after the success callback, so ClearData only sees the data once the
                    // callback is done with it.
                    FinalizeOperation(data);
                }
                else
                {
                    // Data is passed both as the argument and as the async state so the callback
                    // can recover it; this local cancel is not updated, and the operation's value
                    // comes back through EndInvoke instead.
                    targetMethod.BeginInvoke(data, ref cancel, AsyncCallbackMethod, data);
                }
            }
            catch
            {
                // Reached when the synchronous operation or callback throws, or when BeginInvoke
                // fails, so the busy flag is cleared before the exception reaches the caller.
                FinalizeOperation(data);
                throw;
            }
        }

        /// <summary>
        /// A no-op hook that subclasses can override to release data once a run ends; it is called
        /// only for non-null data.
        /// </summary>
        protected virtual void ClearData(TData data)
        {
        }

        private void FinalizeOperation(TData data)
        {
            _inAction = false;
            if (data != null)
            {
                ClearData(data);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AsyncCallbackMethod(IAsyncResult ar)
        {
            var data = default(TData);
            try
            {
                // The cast holds because the result comes from a delegate's BeginInvoke, and it
                // gives back the original delegate for EndInvoke.
                var asyncResult = (AsyncResult)ar;
                data = ar.AsyncState == null ? default(TData) : (TData)ar.AsyncState;
                var d = (OperationAction<TData>)asyncResult.AsyncDelegate;
                var cancel = false;
                // EndInvoke rethrows any exception from the operation and copies out the cancel
                // value it set.
                d.EndInvoke(ref cancel, ar);
                if (!cancel)
                {
                    _success = true;
                    if (_successCallback != null)
                    {
                        _successCallback(data);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Cancels the abort so the thread can go back to the pool; execution then falls
                // through to finalize the run.
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                // Nothing could catch a rethrow on the pool thread, so the run ends here as not
                // successful.
                FinalizeOperation(data);
                return;
            }
            FinalizeOperation(data);
        }

        private OperationAction<TData> GetTargetMethod()
        {
            return _targetMethod;
        }
    }

    public delegate void OperationAction<TData>(TData data, ref bool cancel) where TData: class;
}

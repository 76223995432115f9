/*
 * Always runs a one-argument action on a pool thread via BeginInvoke, then calls the success
 * callback on that thread, with no cancel flag and no data cleanup. A busy flag, set by Start and
 * cleared when the run ends or fails to start, blocks overlapping starts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace QUANOVAN.Soldario.Util.Async
{
    public class Invoker1X<TData>
    {
        private readonly Action<TData> _targetMethod;
        private readonly Action<TData> _successCallback;
        private bool _inAction;

        public Invoker1X(Action<TData> targetMethod,
                           Action<TData> successCallback)
        {
            _targetMethod = targetMethod;
            _successCallback = successCallback;
        }

        public bool InAction => _inAction;

        public void Start(TData data)
        {
            if (_inAction)
            {
                throw new GeneralException("Operation is active");
            }
            _inAction = true;
            try
            {
                // Data also travels as the async state, so the callback can hand it to the success
                // callback.
                GetTargetMethod().BeginInvoke(data, AsyncCallbackMethod, data);
            }
            catch
            {
                FinalizeOperation(data);
                throw;
            }
        }

        private void FinalizeOperation(TData data)
        {
            _inAction = false;
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AsyncCallbackMethod(IAsyncResult ar)
        {
            var data = default(TData);
            try
            {
                var asyncResult = (AsyncResult)ar;
                data = ar.AsyncState == null ? default(TData) : (TData)ar.AsyncState;
                ((Action<TData>)asyncResult.AsyncDelegate).EndInvoke(ar);
                if (_successCallback != null)
                {
                    _successCallback(data);
                }
            }
            catch (ThreadAbortException)
            {
                // Cancels the abort so the pool thread survives; the run is then finalized like a
                // normal end.
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                // The busy flag is cleared, otherwise the instance would stay busy; nothing could
                // catch a rethrow on the pool thread, so the success callback is skipped.
                FinalizeOperation(data);
                return;
            }
            FinalizeOperation(data);
        }

        private Action<TData> GetTargetMethod()
        {
            return _targetMethod;
        }
    }
}

/*
 * Helpers for Windows Forms controls. SetContent places a single child control, docked to fill,
 * into a host. The Invoke and BeginInvoke helpers run a delegate on the thread that owns a
 * control. The variants ending in X always marshal through the control. The others call the
 * delegate directly when no marshalling is needed, so on the UI thread even BeginInvoke runs
 * synchronously.
 */
using System;
using System.Windows.Forms;
using DevExpress.Utils;

namespace TallaNix {
    public static class ControlFns {
        /// <summary>
        /// Does nothing if content is already the host's only child. Otherwise all children are
        /// removed, and a null content leaves the host empty.
        /// </summary>
        public static void SetContent(this Control host, Control content) {
            if (host.Controls.Count == 1 && content == host.Controls[0]) return;
            host.Controls.Clear();
            if (content != null) {
                content.Dock = DockStyle.Fill;
                host.Controls.Add(content);
            }
        }

        /// <summary>
        /// On the owning thread, the delegate runs at once through DynamicInvoke and its exceptions
        /// surface here. From another thread, it is queued and the call returns immediately.
        /// </summary>
        public static void BeginInvoke(Control pDispatcher, Delegate pAction, params Object[] pParams) {
            if (pDispatcher.InvokeRequired) {
                if (pParams != null) pDispatcher.BeginInvoke(pAction, pParams);
                else                 pDispatcher.BeginInvoke(pAction, null);
            } else {
                if (pParams != null) pAction.DynamicInvoke(pParams);
                else                 pAction.DynamicInvoke();
            }
        }

        public static void BeginInvoke<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload) {
            if (dispatcher.InvokeRequired) dispatcher.BeginInvoke(action, new object[] { payload });
            else                           action.Invoke(payload);
        }

        public static void BeginInvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload) {
            dispatcher.BeginInvoke(action, new object[] { payload });
        }

        /// <summary>
        /// From another thread, this blocks the caller until the owning thread has run the
        /// delegate.
        /// </summary>
        public static void Invoke(Control pDispatcher, Delegate pAction, params Object[] pParams) {
            if (pDispatcher.InvokeRequired) {
                if (pParams != null) pDispatcher.Invoke(pAction, pParams);
                else                 pDispatcher.Invoke(pAction, null);
            } else {
                if (pParams != null) pAction.DynamicInvoke(pParams);
                else                 pAction.DynamicInvoke();
            }
        }

        public static void Invoke<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload) {
            if (dispatcher.InvokeRequired) dispatcher.Invoke(action, new object[] { payload });
            else                           action.Invoke(payload);
        }

        public static void InvokeX<TPayload>(Control dispatcher, Action<TPayload> action, TPayload payload) {
            dispatcher.Invoke(action, new object[] { payload });
        }
    }
}

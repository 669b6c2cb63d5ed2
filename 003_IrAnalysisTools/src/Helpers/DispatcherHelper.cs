/*
 * Captures one UI dispatcher and runs actions on it: inline when already on that thread, queued
 * asynchronously otherwise.
 */
using System;
using System.Windows.Threading;

namespace IrAnalysisTools.Helpers
{
    public class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }

        public static void Initialize()
        {
            // Only the first call sets the dispatcher. It must run on the UI thread before
            // CheckBeginInvokeOnUI, which reads UIDispatcher without a null check.
            if (UIDispatcher != null)
                return;
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }
    }
}

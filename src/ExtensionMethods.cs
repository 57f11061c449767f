using System.ComponentModel;
using System.Windows.Forms;


namespace EltaLio
{
    /// <summary>
    /// Extension methods for Control.
    /// Allows execution of code on the owning thread
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Calls InvokeRequired. If InvokeRequired == true then passes
        /// the action to the control.Invoke method, else executes the action
        /// with obj.action()
        /// </summary>
        /// <param name="obj">An ISynchronizeInvoke instance</param>
        /// <param name="action">The action to execute</param>
        public static void InvokeIfRequired(this ISynchronizeInvoke obj, MethodInvoker action)
        {
            // Controls created on another thread must be touched only through Invoke, so the
            // action is marshalled to the owning thread instead of running on the caller's thread.
            if (obj.InvokeRequired)
            {
                // The action takes no parameters, so an empty argument array is passed.
                obj.Invoke(action, new object[0]);
            }
            else
            {
                // Already on the owning thread, so the action runs at once.
                action();
            }
        }
    }
}

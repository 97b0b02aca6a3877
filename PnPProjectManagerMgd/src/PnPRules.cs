/*
 * Declares the context that rule operators call into: concrete contexts read, write and check
 * variables and tables, while the base class only raises failure events that carry a status and
 * the variable involved.
 */
using System;
using Autodesk.ZenlaTro.ProjectManager;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public class VariableOperationFailedEventArgs : System.EventArgs
    {
        public VariableOperationStatus Status;
        public PnPVariable Variable;
        public VariableOperationFailedEventArgs(VariableOperationStatus s, PnPVariable v)
        {
            Status = s;
            Variable = v;
        }
    }

	//This is the main class that encapsulates the execution logic. Methods
	//specialized to a project type will extend this class.
	public abstract class PnPExecuteContext
	{
		public abstract object GetVariableValue(PnPVariable prop);
		public abstract void SetVariableValue(PnPVariable prop, object val);

		public abstract void ValidateVariable(PnPVariable prop);
		public abstract void ValidateTable(string tabname);

	    public event GetVariableValueFailedHandler GetVariableValueFailed;

		public event GetVariableValueFailedHandler SetVariableValueFailed;

        /// <summary>
        /// Raises the event only when a handler is attached, passing this context as the sender;
        /// the Set variant below works the same way with its own event.
        /// </summary>
        public void OnGetVariableValueFailed(VariableOperationFailedEventArgs e)
        {
            if (GetVariableValueFailed != null)
            {
                GetVariableValueFailed( this, e );
            }
        }

        public void OnSetVariableValueFailed(VariableOperationFailedEventArgs e)
        {
            if (SetVariableValueFailed != null)
            {
                SetVariableValueFailed( this, e );
            }
        }

		public PnPExecuteContext()
		{
		}

	}
}

namespace SLLogger
{
    internal sealed partial class _DSLLoggerEvents_EventProvider
    {
        /// <summary>
        /// The interface's event; its accessors hand on to add_OnNotify and remove_OnNotify.
        /// </summary>
        event _DSLLoggerEvents_OnNotifyEventHandler _DSLLoggerEvents_Event.OnNotify
        {
            add { add_OnNotify(value); }
            remove { remove_OnNotify(value); }
        }

        /// <summary>
        /// Unadvises every sink and releases the connection point, so that a later add runs Init again.
        /// </summary>
        public void Finalize()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_DSLLoggerEvents_SinkHelper tempSinkHelper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}

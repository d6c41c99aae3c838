/*
 * Declares managed bindings for a COM logging control and connects its outgoing OnNotify event to
 * .NET delegates. Callers use the SLLogger interface, which creates an SLLoggerClass instance, and
 * its method calls go out through the listed DispIds. Subscribing to OnNotify goes through
 * _DSLLoggerEvents_EventProvider. On the first subscription it finds the connection point for
 * _DSLLoggerEvents, then gives each handler its own advised _DSLLoggerEvents_SinkHelper and keeps
 * that helper in a list. The control calls back into the helper's OnNotify, which forwards the
 * message to the stored delegate, and unsubscribing unadvises the matching helper.
 */
namespace SLLogger
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    ///The _DSLLoggerEvents event helper class.
    ///Provides methods for connecting an event sink to the connection point.
    ///</summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DSLLoggerEvents_SinkHelper : _DSLLoggerEvents
    {
        /// <summary>
        /// Handler set by add_OnNotify only after Advise returns, so a callback that arrives
        /// earlier, or on a sink with no handler, is dropped by the null check in OnNotify.
        /// </summary>
        public _DSLLoggerEvents_OnNotifyEventHandler m_OnNotifyDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this sink; remove_OnNotify passes it to
        /// Unadvise, so it must stay paired with the sink that produced it.
        /// </summary>
        public int m_dwCookie;
        // This call will occur when the component calls OnNotify()
        public void OnNotify(string im_sMsg)
        {
            if (m_OnNotifyDelegate != null) m_OnNotifyDelegate(im_sMsg);
        }

        /// <summary>
        /// Internal, so sinks are created only inside this assembly by the event provider; a cookie
        /// of 0 and a null handler mark a sink that has not been advised yet.
        /// </summary>
        internal _DSLLoggerEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnNotifyDelegate = null;
        }
    }
    
    /// <summary>
    /// Strongly typed event provider to abstract away usage of the IConnectionPoint interface which usually requires method calls.
    /// </summary>
    internal sealed partial class _DSLLoggerEvents_EventProvider : _DSLLoggerEvents_Event, IDisposable
    {
        /// <summary>
        /// COM object given to the constructor and kept for the provider's lifetime, so Init can
        /// look up the connection point again after the last handler was removed.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink helper per added handler, in the order they were added; null before the first
        /// add and again after the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for _DSLLoggerEvents; a null value also signals that Init must run on
        /// the next add.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    
        // This function will query the source for the connection point of the event interface
        // and prepare the list that keeps track of the sinks.
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // The connection point is looked up by the event interface's GUID, taken from its Guid
            // attribute.
            System.Guid tmp_guid = typeof(_DSLLoggerEvents).GUID;
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tempConnectionPoint);
            this.m_ConnectionPoint = tempConnectionPoint;
            // Init replaces the sink list, so it is called only when no connection point exists,
            // which is when the list is empty or null.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// This will add a delegate to the invocation list. If there is no connection point yet, we will init it; then a new sink is created and Advised.
        /// </summary>
        /// <param name="handler"></param>
        public void add_OnNotify(_DSLLoggerEvents_OnNotifyEventHandler handler)
        {
            // Locks on the provider itself so add and remove calls from different threads cannot
            // interleave while the list and connection point change.
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                _DSLLoggerEvents_SinkHelper tempSinkHelper = new _DSLLoggerEvents_SinkHelper();
                int tempCookie = 0;
                // Advise hands the sink to the COM source, which will then call its OnNotify.
                // Adding the same handler twice advises two sinks, and that handler then runs
                // twice for each notification.
                m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_OnNotifyDelegate = handler;
                this.m_aEventSinkHelpers.Add(tempSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// This will remove a delegate from the invocation list
        /// </summary>
        /// <param name="handler"></param>
        public void remove_OnNotify(_DSLLoggerEvents_OnNotifyEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int tempCount = this.m_aEventSinkHelpers.Count;
                    // Scans in add order and detaches only the first sink whose handler equals the
                    // given one, so a handler added twice needs two removes; removing a handler
                    // that was never added changes nothing.
                    for (int tempIndex = 0; (tempIndex < tempCount); tempIndex = (tempIndex + 1))
                    {
                        _DSLLoggerEvents_SinkHelper tempSinkHelper = ((_DSLLoggerEvents_SinkHelper)(this.m_aEventSinkHelpers[tempIndex]));
                        if (((tempSinkHelper.m_OnNotifyDelegate != null) 
                                    && tempSinkHelper.m_OnNotifyDelegate.Equals(handler)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(tempIndex);
                            m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                            // tempCount is the count taken before RemoveAt, so 1 means the sink
                            // just removed was the last. The connection point is then released and
                            // both fields are nulled, so the next add runs Init again. For
                            // example, with two handlers the first remove keeps the connection
                            // point and the second releases it.
                            if ((tempCount == 1))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Constructor will init the ConnectionPointContainer to allow for later discovery/creation of COM callback interface.
        /// </summary>
        /// <param name="source"></param>
        public _DSLLoggerEvents_EventProvider(object source)
        {
            // The cast requires source to implement IConnectionPointContainer; no connection point
            // is requested until the first handler is added.
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(source));
        }
        
        /// <summary>
        /// The Dispose will clean up any ties this has to the COM connection point as well as release
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Runs the provider's Finalize cleanup directly, then suppresses finalization so the
            // garbage collector does not run that cleanup a second time.
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// OnNotify event handler
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSLLoggerEvents_OnNotifyEventHandler([MarshalAs(UnmanagedType.BStr)] string im_sMsg);
    
    /// <summary>
    /// _DSLLogger Interface
    /// </summary>
    [Guid("86DBFAD9-8F7A-4A9E-A58F-C1FD47C7D1C0")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DSLLogger
    {
        
        /// <summary>
        /// With InterfaceIsIDispatch, calls go through IDispatch by these DispIds rather than by
        /// vtable slot, so each id must match the one the control publishes for that method.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AboutBox();
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ChangeSeverity(int iSeverity);
        
        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ChangeLogId(long iId);
        
        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnShowVisualizer();
        
        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ShowMessages(int bShow);
        
        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ShowErrors(int bShow);
        
        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ShowWarnings(int bShow);
        
        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ClearLog();
        
        [DispId(11)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void StopLogging();
        
        [DispId(12)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void StartLogging();
    }

    /// <summary>
    /// _DSLLoggerEvents Interface
    /// </summary>
    [Guid("2C1E9912-BE92-449A-97F3-2BCDECD954BF")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DSLLoggerEvents
    {
        
        /// <summary>
        /// The message arrives as a BSTR and is marshaled to a managed string; the sink helper
        /// implements this method to receive the callback.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnNotify([MarshalAs(UnmanagedType.BStr)] string im_sMsg);
    }
    
    /// <summary>
    /// _DSLLoggerEvents_Event Interface: the control's events, hooked up through
    /// _DSLLoggerEvents_EventProvider
    /// </summary>
    [ComEventInterface(typeof(_DSLLoggerEvents), typeof(_DSLLoggerEvents_EventProvider))]
    [ComVisible(false)]
    public interface _DSLLoggerEvents_Event
    {
        /// <summary>
        /// Through the ComEventInterface attribute, the runtime routes adding or removing a handler
        /// here to add_OnNotify and remove_OnNotify on _DSLLoggerEvents_EventProvider, built with
        /// the COM object as source.
        /// </summary>
        event _DSLLoggerEvents_OnNotifyEventHandler OnNotify;
    }

    /// <summary>
    /// SLLogger: the coclass interface; new SLLogger() creates SLLoggerClass
    /// </summary>
    [Guid("86DBFAD9-8F7A-4A9E-A58F-C1FD47C7D1C0")]
    [CoClass(typeof(SLLoggerClass))]
    [ComImport()]
    public interface SLLogger : _DSLLogger, _DSLLoggerEvents_Event
    {
    }
    
    /// <summary>
    /// SLLoggerClass
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("984C292D-F7FD-4C96-99FE-491594AE0A00")]
    [ComSourceInterfaces("SLLogger._DSLLoggerEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ComImport()]
    public class SLLoggerClass : _DSLLogger, SLLogger, _DSLLoggerEvents_Event
    {
        
        /// <summary>
        /// These extern members with InternalCall have no managed body; the runtime forwards each
        /// call to the COM object by its DispId.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void AboutBox();
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ChangeSeverity(int iSeverity);
        
        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ChangeLogId(long iId);
        
        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void OnShowVisualizer();
        
        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ShowMessages(int bShow);
        
        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ShowErrors(int bShow);
        
        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ShowWarnings(int bShow);
        
        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ClearLog();
        
        [DispId(11)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void StopLogging();
        
        [DispId(12)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void StartLogging();
        
        /// <summary>
        /// The runtime also supplies this event's add and remove, which connect to the control
        /// through _DSLLoggerEvents_EventProvider.
        /// </summary>
        public virtual extern event _DSLLoggerEvents_OnNotifyEventHandler OnNotify;
    }
}

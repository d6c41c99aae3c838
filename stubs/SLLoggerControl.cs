// Stand-in for the SLLogger ActiveX control, and for the two steps of Windows' COM that Mono lacks
// here: activating the control and hooking its events up. It is not the control's code: a native
// COM object built from delegates, which records the calls it receives and sends messages to the
// sinks advised on its connection point.
namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using SLLogger;

    public sealed class SLLoggerControl
    {
        delegate int LookupCall(IntPtr self, ref Guid iid, out IntPtr ppv);
        delegate int SelfCall(IntPtr self);
        delegate int IntCall(IntPtr self, int arg);
        delegate int LongCall(IntPtr self, long arg);
        delegate int AdviseCall(IntPtr self, IntPtr sink, out int cookie);

        const int E_NOINTERFACE = unchecked((int)0x80004002);
        const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        static readonly Guid IUnknownId = new Guid("00000000-0000-0000-C000-000000000046");

        // The vtables hold pointers to these delegates, and a wrapper's finalizer may Release the control
        // after the stand-in is gone, so they are kept as long as the process.
        static readonly List<Delegate> slots = new List<Delegate>();
        readonly Dictionary<int, _DSLLoggerEvents> sinks = new Dictionary<int, _DSLLoggerEvents>();
        readonly IntPtr control;
        readonly IntPtr connectionPoint;
        // One count for both objects, which are never freed.
        int references;
        int lastCookie;

        /// <summary>The _DSLLogger calls received, in order, as Name(argument).</summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>How often the connection point was looked up.</summary>
        public int Lookups { get; private set; }

        /// <summary>How many sinks are advised.</summary>
        public int Sinks { get { return sinks.Count; } }

        public SLLoggerControl()
        {
            // IConnectionPoint: Advise is slot 5 and Unadvise 6; slots 3 and 4 are never called.
            connectionPoint = Build(new[] { IUnknownId, typeof(IConnectionPoint).GUID },
                null, null,
                (AdviseCall)((IntPtr self, IntPtr sink, out int cookie) =>
                {
                    cookie = ++lastCookie;
                    sinks.Add(cookie, (_DSLLoggerEvents)Marshal.GetObjectForIUnknown(sink));
                    return 0;
                }),
                (IntCall)((self, cookie) => sinks.Remove(cookie) ? 0 : CONNECT_E_NOCONNECTION));
            // FindConnectionPoint is slot 4 of IConnectionPointContainer, _DSLLogger's calls are slots 7 to 16.
            control = Build(new[] { IUnknownId, typeof(IConnectionPointContainer).GUID, typeof(_DSLLogger).GUID },
                null,
                (LookupCall)((IntPtr self, ref Guid iid, out IntPtr found) =>
                {
                    Lookups++;
                    found = iid == typeof(_DSLLoggerEvents).GUID ? connectionPoint : IntPtr.Zero;
                    if (found == IntPtr.Zero) return CONNECT_E_NOCONNECTION;
                    references++;
                    return 0;
                }),
                null, null,
                Call("AboutBox"), CallWithInt("ChangeSeverity"), CallWithLong("ChangeLogId"), Call("OnShowVisualizer"),
                CallWithInt("ShowMessages"), CallWithInt("ShowErrors"), CallWithInt("ShowWarnings"),
                Call("ClearLog"), Call("StopLogging"), Call("StartLogging"));
        }

        /// <summary>The control typed SLLoggerClass, as new SLLogger.SLLogger() gives it on Windows.</summary>
        public SLLoggerClass Create()
        {
            return (SLLoggerClass)Marshal.GetTypedObjectForIUnknown(control, typeof(SLLoggerClass));
        }

        /// <summary>Sends the message to every advised sink, as the control fires OnNotify.</summary>
        public void Send(string message)
        {
            foreach (_DSLLoggerEvents sink in sinks.Values)
            {
                sink.OnNotify(message);
            }
        }

        /// <summary>
        /// Hooks the control's events up as the runtime does: creates the provider that the
        /// ComEventInterfaceAttribute on _DSLLoggerEvents_Event names, for this control.
        /// </summary>
        public static _DSLLoggerEvents_Event Events(object control)
        {
            ComEventInterfaceAttribute hookUp = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
                typeof(_DSLLoggerEvents_Event), typeof(ComEventInterfaceAttribute));
            return (_DSLLoggerEvents_Event)Activator.CreateInstance(hookUp.EventProvider, control);
        }

        Delegate Call(string name)
        {
            return (SelfCall)(self => Record(name + "()"));
        }

        Delegate CallWithInt(string name)
        {
            return (IntCall)((self, arg) => Record(name + "(" + arg + ")"));
        }

        Delegate CallWithLong(string name)
        {
            return (LongCall)((self, arg) => Record(name + "(" + arg + ")"));
        }

        int Record(string call)
        {
            Calls.Add(call);
            return 0;
        }

        // A native COM object: a block whose first word points to a vtable of QueryInterface, AddRef,
        // Release and the given slots (null for one that is never called), answering the given ids.
        IntPtr Build(Guid[] ids, params Delegate[] methods)
        {
            IntPtr self = Marshal.AllocHGlobal(IntPtr.Size);
            IntPtr vtable = Marshal.AllocHGlobal(IntPtr.Size * (methods.Length + 3));
            Marshal.WriteIntPtr(self, vtable);
            List<Delegate> all = new List<Delegate>
            {
                (LookupCall)((IntPtr p, ref Guid iid, out IntPtr ppv) =>
                {
                    ppv = Array.IndexOf(ids, iid) < 0 ? IntPtr.Zero : p;
                    if (ppv == IntPtr.Zero) return E_NOINTERFACE;
                    references++;
                    return 0;
                }),
                (SelfCall)(p => ++references),
                (SelfCall)(p => --references)
            };
            all.AddRange(methods);
            for (int i = 0; i < all.Count; i++)
            {
                Marshal.WriteIntPtr(vtable, i * IntPtr.Size, all[i] == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(all[i]));
            }
            slots.AddRange(all);
            return self;
        }
    }
}

/*
 * Checks the SLLogger interop types against a COM object that records the calls it receives and
 * passes Send on to its advised sinks. Most tests hook OnNotify through the provider that Events
 * creates, then read Lookups and Sinks to check how adds, removes and Dispose advise and unadvise
 * sinks.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using SLLogger;
    using Stubs;
    using Xunit;

    public class InteropTests
    {
        /// <summary>
        /// xUnit makes a new InteropTests for each test, so each test starts with a fresh control
        /// that has no calls, no lookups and no sinks.
        /// </summary>
        readonly SLLoggerControl control = new SLLoggerControl();
        readonly List<string> received = new List<string>();

        /// <summary>
        /// Receive is one method, so each += Receive and -= Receive builds delegates that compare
        /// equal, which lets a later remove match an earlier add.
        /// </summary>
        void Receive(string message)
        {
            received.Add(message);
        }

        [Fact]
        public void TheTenCallsReachTheControlInOrderWithTheirArguments()
        {
            SLLogger logger = control.Create();
            logger.AboutBox();
            logger.ChangeSeverity(3);
            // 5000000000 does not fit in an int, so the recorded text shows that the 64-bit
            // argument arrives whole.
            logger.ChangeLogId(5000000000L);
            logger.OnShowVisualizer();
            logger.ShowMessages(1);
            logger.ShowErrors(0);
            logger.ShowWarnings(1);
            logger.ClearLog();
            logger.StopLogging();
            logger.StartLogging();
            Assert.Equal(new[] { "AboutBox()", "ChangeSeverity(3)", "ChangeLogId(5000000000)", "OnShowVisualizer()",
                "ShowMessages(1)", "ShowErrors(0)", "ShowWarnings(1)", "ClearLog()", "StopLogging()", "StartLogging()" },
                control.Calls);
        }

        [Fact]
        public void AHandlerGetsTheMessagesInOrderUntilItIsRemoved()
        {
            _DSLLoggerEvents_Event events = SLLoggerControl.Events(control.Create());
            events.OnNotify += Receive;
            control.Send("first");
            control.Send("second");
            events.OnNotify -= Receive;
            control.Send("after");
            Assert.Equal(new[] { "first", "second" }, received);
            Assert.Equal(0, control.Sinks);
        }

        [Fact]
        public void AnAddAfterTheLastRemoveLooksTheConnectionPointUpAgain()
        {
            _DSLLoggerEvents_Event events = SLLoggerControl.Events(control.Create());
            events.OnNotify += Receive;
            events.OnNotify -= Receive;
            events.OnNotify += Receive;
            control.Send("again");
            // The first add looks the connection point up, and the add after the last remove must
            // look it up again, giving 2.
            Assert.Equal(2, control.Lookups);
            Assert.Equal(new[] { "again" }, received);
        }

        [Fact]
        public void TheSameDelegateAddedTwiceGetsEachMessageTwiceAndOneRemoveLeavesOne()
        {
            _DSLLoggerEvents_Event events = SLLoggerControl.Events(control.Create());
            _DSLLoggerEvents_OnNotifyEventHandler handler = Receive;
            events.OnNotify += handler;
            // Adding the same delegate twice advises two sinks, so each message arrives twice
            // until one remove unadvises one of them.
            events.OnNotify += handler;
            control.Send("twice");
            events.OnNotify -= handler;
            control.Send("once");
            Assert.Equal(new[] { "twice", "twice", "once" }, received);
            Assert.Equal(1, control.Sinks);
        }

        [Fact]
        public void DisposeUnadvisesEverySink()
        {
            _DSLLoggerEvents_Event events = SLLoggerControl.Events(control.Create());
            events.OnNotify += Receive;
            events.OnNotify += message => received.Add("other " + message);
            ((IDisposable)events).Dispose();
            control.Send("after");
            Assert.Empty(received);
            Assert.Equal(0, control.Sinks);
        }

        [Fact]
        public void AProviderForAnObjectThatIsNoConnectionPointContainerThrows()
        {
            // Activator.CreateInstance wraps what the provider's constructor throws in a
            // TargetInvocationException, so the cast failure is checked as the inner exception.
            TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => SLLoggerControl.Events(new object()));
            Assert.IsType<InvalidCastException>(thrown.InnerException);
        }

        [Fact]
        public void RemovingAHandlerThatWasNeverAddedChangesNothing()
        {
            _DSLLoggerEvents_Event events = SLLoggerControl.Events(control.Create());
            events.OnNotify -= Receive;
            events.OnNotify += Receive;
            // A new lambda equals no added delegate, so this remove matches nothing.
            events.OnNotify -= message => received.Add("never added");
            control.Send("still");
            Assert.Equal(new[] { "still" }, received);
            Assert.Equal(1, control.Sinks);
            // One lookup shows that the remove before any add did not look the connection point
            // up.
            Assert.Equal(1, control.Lookups);
        }
    }
}

/*
 * Hooks a console handler to the control's OnNotify event, makes each of the ten logger calls
 * once, prints what the control recorded, then has the control send each argument to that handler.
 */
using System;
using SLLogger;
using Stubs;

class Program
{
    static int Main(string[] args)
    {
        // Without arguments there would be nothing to send, so it prints usage and returns 1.
        if (args.Length == 0)
        {
            Console.WriteLine("usage: Example.exe message...");
            return 1;
        }
        SLLoggerControl control = new SLLoggerControl();
        SLLogger.SLLogger logger = control.Create();
        _DSLLoggerEvents_Event events = SLLoggerControl.Events(logger);
        events.OnNotify += message => Console.WriteLine("OnNotify: " + message);

        logger.StartLogging();
        logger.ChangeSeverity(2);
        logger.ChangeLogId(42);
        logger.ShowMessages(1);
        logger.ShowErrors(1);
        logger.ShowWarnings(0);
        logger.ClearLog();
        logger.OnShowVisualizer();
        logger.AboutBox();
        logger.StopLogging();
        Console.WriteLine("control received: " + string.Join(", ", control.Calls));

        foreach (string message in args)
        {
            control.Send(message);
        }
        ((IDisposable)events).Dispose();
        return 0;
    }
}

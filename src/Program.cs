using System.Diagnostics;

namespace PelneVel;

internal static class Program
{
    private const string InstanceName = "PelneVel.SingleInstance";

    // Set by the language switch: the program starts itself again once this instance has let go
    // of the single-instance lock.
    internal static bool RestartRequested;

    [STAThread]
    private static void Main()
    {
        using var mutex = new Mutex(true, InstanceName, out bool first);
        using var activate = new EventWaitHandle(false, EventResetMode.AutoReset, InstanceName + ".Activate");
        if (!first)
        {
            // A second start only brings the running window forward.
            activate.Set();
            return;
        }

        Loc.Load();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        var form = new Form1();
        var listener = new Thread(() =>
        {
            while (activate.WaitOne())
            {
                if (form.IsDisposed) return;
                try { form.BeginInvoke(new Action(form.ActivateFromSecondInstance)); } catch { }
            }
        }) { IsBackground = true };
        listener.Start();
        Application.Run(form);
        mutex.ReleaseMutex();
        if (RestartRequested) Process.Start(Application.ExecutablePath);
    }
}

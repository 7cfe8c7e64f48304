/*
 * Draws a 270-degree arc that turns 30 degrees every 80 ms while it runs. Start shows the control
 * and starts the timer, and Stop halts the timer and hides it, so the spinner is visible only
 * while it turns.
 */
using Timer = System.Windows.Forms.Timer;

namespace PelneVel;

/// <summary>A small turning arc shown beside the folder title while a folder loads.</summary>
internal sealed class FolderSpinner : Control
{
    /// <summary>
    /// A Forms timer ticks on the UI thread, so the tick handler can change _angle and call
    /// Invalidate directly.
    /// </summary>
    private readonly Timer _timer = new() { Interval = 80 };
    private int _angle;

    public FolderSpinner()
    {
        Size = new Size(16, 16);
        Visible = false;
        DoubleBuffered = true;
        // Each tick adds 30 degrees modulo 360, so 12 ticks (about 960 ms) make a full turn, and
        // 330 wraps to 0.
        _timer.Tick += (_, __) => { _angle = (_angle + 30) % 360; Invalidate(); };
    }

    public bool Running => _timer.Enabled;

    public void Start() { Visible = true; _timer.Start(); }

    public void Stop() { _timer.Stop(); Visible = false; }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using var pen = new Pen(ForeColor, 2);
        // The 2 px inset and the size minus 5 keep the 2 px pen inside the 16x16 bounds, and the
        // 90-degree gap is what makes the turning visible.
        e.Graphics.DrawArc(pen, 2, 2, Width - 5, Height - 5, _angle, 270);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) _timer.Dispose();
        base.Dispose(disposing);
    }
}

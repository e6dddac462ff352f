using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// The header behind the logo and the title. Its labels are transparent, so they show this
// gradient, which fades into the window's own background at the bottom edge.
internal class Backdrop : Panel {
    public Backdrop() { DoubleBuffered = true; ResizeRedraw = true; }

    protected override void OnPaintBackground(PaintEventArgs e) {
        // A gradient brush cannot be made over an empty rectangle, as while the form lays out.
        if (Width <= 0 || Height <= 0) return;
        using (var brush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(38, 62, 88), Parent == null ? BackColor : Parent.BackColor, LinearGradientMode.Vertical))
            e.Graphics.FillRectangle(brush, ClientRectangle);
    }
}

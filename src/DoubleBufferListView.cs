/*
 * Turns on double buffering so repainting this DataGridView happens off-screen, reducing flicker.
 */
using System.Windows.Forms;

namespace ObveZa
{
    class DoubleBufferListView : DataGridView
    {
        public DoubleBufferListView()
        {
            this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();
        }
    }
}

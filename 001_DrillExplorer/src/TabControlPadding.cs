/*
 * Hooks a TabControl's window so that, after each normal paint, its right and bottom edge strips
 * below the tab headers are filled with the parent's background colour; selecting a tab forces
 * that repaint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DrillExplorer
{
    /// <summary>
    /// Externalize the tab control padding
    /// https://social.msdn.microsoft.com/Forums/vstudio/en-US/e15cdeee-f1c7-43c0-851c-bf4146e1aecd/how-to-remove-tabcontrol-rectangular-border
    /// </summary>
    public class TabControlPadding : NativeWindow
    {
        private const int WM_PAINT = 0x0F;
        private TabControl tabControl;

        public TabControlPadding(TabControl tc)
        {
            this.tabControl = tc;
            this.tabControl.Selected += tabControl_Selected;
            this.AssignHandle(tc.Handle);
        }

        private void tabControl_Selected(object sender, TabControlEventArgs e)
        {
            tabControl.Invalidate();
        }

        protected override void WndProc(ref Message m)
        {
            // The base paint runs first, so the fill draws over it.
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT)
            {
                using (var graphics = Graphics.FromHwnd(m.HWnd))
                {
                    if (this.tabControl.Parent != null)
                    {
                        // The clip excludes the rectangle 0,0,(Width-2),(Height-1), leaving
                        // drawable only x≥Width-2 and y≥Height-1; a 200x100 control keeps columns
                        // 198–199 and row 99.
                        graphics.SetClip(new Rectangle(0, 0, tabControl.Width - 2, tabControl.Height - 1), CombineMode.Exclude);

                        using (var backgroundBrush = new SolidBrush(this.tabControl.Parent.BackColor))
                        {
                            graphics.FillRectangle(backgroundBrush, new Rectangle(0, tabControl.ItemSize.Height + 2, tabControl.Width, tabControl.Height - (tabControl.ItemSize.Height + 2)));
                        }
                    }
                }
            }
        }
    }
}

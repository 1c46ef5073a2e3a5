/*
 * Hosts a grid's column header strip: FitData sizes the control from the assigned Grid, the Paint
 * handler draws each column header left to right with a one-pixel gap after each, and mouse and
 * cursor messages go to an optional IDragColumns. Grid must be assigned before FitData,
 * LayoutControls or painting, since those read it without a null check. A drag starts on mouse
 * down while the control holds capture and moves while capture lasts. It ends with commit true on
 * mouse up, and with commit false when capture is lost.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using SaiNode.Schema.SD;
using Zalvazo.Devices;
using Pr0fileEditorForms;
using SaiPaint;
using SaiInplaceEdit;

namespace Zalvazo.ViewData
{
    public class ViewGridHeader : ViewGridHeaderBase
    {
        public ViewGridHeader()
        {
            InitializeComponent();
            Paint += new PaintEventHandler(ViewGridHeader_Paint);
            // avoid column border flicker
            DoubleBuffered = true;
            ShowHeader = true;
        }
        /// <summary>
        /// When false, the paint handler draws nothing.
        /// </summary>
        public bool ShowHeader
        {
            get;
            set;
        }
        /// <summary>
        /// Optional: every handler checks it for null, so without a dragger the header only paints.
        /// </summary>
        IDragColumns m_columnDragger;
        public IDragColumns ColumnDragger
        {
            get
            {
                return m_columnDragger;
            }
            set
            {
                m_columnDragger = value;
            }
        }

        Grid m_grid;
        public Grid Grid
        {
            get
            {
                return m_grid;
            }
            set
            {
                m_grid = value;
            }
        }
        /// <summary>
        /// Height is one pixel more than the tallest header cell, and width is the grid body width
        /// raised to at least minWidth; for example, a body of 300 with minWidth 400 gives 400.
        /// </summary>
        public void FitData(int minWidth)
        {
            Height = m_grid.MaxHeaderCellHeight + 1;
            int width = m_grid.BodySize.Width;
          
                if (width < minWidth)
                {
                    width = minWidth;
                }
           
            Width = width;
            LayoutControls();
        }
        public void LayoutControls()
        {
            System.Drawing.Rectangle rect = ClientRectangle;
            rect.Height -= 1;

            int x = 0;
            foreach (Column c in m_grid.Columns)
            {
                rect.X = x;
                rect.Width = c.Width;
                x += c.Width + 1;
            }
            if (m_grid.NewShiftColumn != null)
            {
                Column c = m_grid.NewShiftColumn;
                rect.X = x;
                rect.Width = c.Width;
                x += c.Width + 1;
            }

        }   
        /// <summary>
        /// Each column gets a rectangle at the running X with the full display height, and X then
        /// advances by the width plus one. Widths 50 and 30 place headers at 0 and 51 and leave X
        /// at 82. When NewShiftColumn is set, it is painted after the regular columns in the same
        /// way.
        /// </summary>
        private void ViewGridHeader_Paint(object sender, PaintEventArgs e)
        {
            // Returning early means this handler draws nothing while headers are hidden or the
            // control is not visible.
            if (!ShowHeader)
            {
                return;
            }
            if (!Visible)
            {
                return;
            }
            Graphics g = e.Graphics;
            Pen p = new Pen(SaiPaint.UIColors.CellFrame);
            Rectangle rect = new Rectangle(0, 0, 0, DisplayRectangle.Height);
            Point p1 = new Point();
            Point p2 = new Point();
            foreach (Column c in m_grid.Columns)
            {
                rect.Width = c.Width;
                c.Header.Paint(g, rect);
                p1.X = rect.Right;
                p1.Y = rect.Top;
                p2.X = rect.Right;
                p1.Y = rect.Bottom;
                g.DrawLine(p, p1, p2);
                rect.X += c.Width + 1;
            }
            Column newShift = m_grid.NewShiftColumn;
            if (newShift != null)
            {
                rect.Width = newShift.Width;
                newShift.Header.Paint(g, rect);
                p1.X = rect.Right;
                p1.Y = rect.Top;
                p2.X = rect.Right;
                p1.Y = rect.Bottom;
                g.DrawLine(p, p1, p2);
                rect.X += newShift.Width + 1;
            }
            // bottom line
            p2.X = 0;
            p2.Y = p1.Y = rect.Bottom - 1;
            g.DrawLine(p, p2, p1);
            // top line
            g.DrawLine(p, 0, 0, rect.X - 1, 0);
            p.Dispose();
        }
        /// <summary>
        /// Closes any open in-place editor before the press reaches the dragger or the base
        /// handling.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            InplaceEditManager.Instance.Close(false);
            if (Capture)
            {
                if (m_columnDragger != null)
                {
                    m_columnDragger.StartDragColumns(e);
                }
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture)
            {
                if (m_columnDragger != null)
                {
                    m_columnDragger.MoveDragColumns();
                }
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Called on every release, with or without capture, so the dragger must accept an end
            // call when no drag is in progress.
            if (m_columnDragger != null)
            {
                m_columnDragger.EndDragColumns(true);
            }
            base.OnMouseUp(e);
        }
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Whenever capture is lost, the drag is ended with commit false.
            if (!Capture)
            {
                if (m_columnDragger != null)
                {
                    m_columnDragger.EndDragColumns(false);
                }
            }
            base.OnMouseCaptureChanged(e);
        }
        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // Returning without calling base skips the default cursor handling, so the cursor the
            // dragger sets is not replaced; with no dragger the message is still not passed on.
            if (m.Msg == ViewGrid.WM_SETCURSOR)
            {
                if (m_columnDragger != null)
                {
                    m_columnDragger.SetCursor();
                }
                return;
            }
            base.WndProc(ref m);
        }

        private System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        /// <summary>
        /// Only visibility changes copy ShowHeader to Grid.ShowHeaders; setting ShowHeader alone
        /// does not update the grid.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Grid != null)
            {
                Grid.ShowHeaders = ShowHeader;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }

}

using System;
using System.Drawing;

namespace Zalvazo.ViewData
{
    /// <summary>
    ///	IDisposable wrapper for graphics double buffering.
    /// </summary>
    public class GraphicsPage : IDisposable
    {
        #region Members

        Graphics origGfx;
        Bitmap buffer;
        Graphics grafx;

        Rectangle gfxRect;
        Rectangle origRect = Rectangle.Empty;

        bool disposed = false;

        #endregion

        #region Properties

        /// <summary>
        /// Graphics buffer rectangle.
        /// </summary>
        public Rectangle rectangle
        {
            get { return gfxRect; }
        }

        /// <summary>
        /// Graphics buffer.
        /// </summary>
        public Graphics graphics
        {
            get { return grafx; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="graphics">Graphics to buffer.</param>
        /// <param name="rectangle">Rectangle size of buffer.</param>
        public GraphicsPage(Graphics graphics, Rectangle rectangle)
        {
            origGfx = graphics;
            origRect = rectangle;
        }

        #endregion

        #region Painting methods

        /// <summary>
        /// Call this method before painting to a graphics device.
        /// </summary>
        /// <returns>True if the buffer was created.</returns>
        public bool StartPaint()
        {
            if (origRect == Rectangle.Empty)
                return false;

            if (origRect.Height <= 0)
                return false;

            if (origRect.Width <= 0)
                return false;

            // Create the graphics buffer.
            buffer = new Bitmap(origRect.Width, origRect.Height);
            grafx = Graphics.FromImage(buffer);

            gfxRect = new Rectangle(0, 0, origRect.Width, origRect.Height);

            return true;
        }

        /// <summary>
        /// Call this method when painting to a graphics device has completed.
        /// </summary>
        public void FinishPaint()
        {
            origGfx.DrawImage(buffer, origRect, gfxRect, GraphicsUnit.Pixel);
        } 

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (grafx != null)
                    grafx.Dispose();
                if (buffer != null)
                    buffer.Dispose();

                this.disposed = true;
            }
        }

        #endregion
    }
}

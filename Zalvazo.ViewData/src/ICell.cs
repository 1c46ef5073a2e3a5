/*
 * Declares what a grid cell supplies: painting in plain, highlighted and hot-tracked states, hit
 * testing, click handling, and binding to profile, control, command and shift data by HID. A
 * three-valued Direction enum is declared alongside.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SaiNode.Schema.SD;
using Zalvazo.Devices;

namespace Zalvazo.ViewData
{
    public interface ICell
    {
        int NCellUnitsHigh { get;}

        void Paint(Graphics graphics, Rectangle rectangle);
        /// <summary>
        /// The callback's HitTestRectangle takes the cell, a hit rectangle and an int token, the
        /// same kind of token that Clicked and HotTrack receive.
        /// </summary>
        bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells);
        void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token);
        void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot);
        void SetReferences(Profile profile, ControlList controlList, CommandList commandList, ShiftList shiftList, Shift shift, BaseHid templateHid, ControlProgrammable thisControl, Notifications notify);
        bool IsShiftButton { get;}
        bool Disabled { get; }
        void MarkAsShiftButton();
        uint Hid { get;}
        void PaintHighlighted(Graphics graphics, Rectangle rectangle);
        void PaintUNHighlighted(Graphics graphics, Rectangle rectangle);
        bool Highlighted { get;set;}

        int Height { get;}
        bool ContainsHid(uint hid);
        void SetCellControlReference(uint hid, HidControl control);
        bool ContainsChildren { get;}
        bool Selected { get;set;}
        int Index { get;}
        bool HasCellMenu { get;}
    }

    public enum Direction
    {
        Up,
        Down,
        NONE
    };
}

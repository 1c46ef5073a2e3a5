/*
 * Event data for a menu action: a working rectangle plus one kind of target, which is a band, a
 * control button, an up or down directional, or a fallback bands and band pair. Each constructor
 * sets only its own target fields and the rectangle. The properties for the other kinds stay null,
 * so a handler can tell the case by which one is set.
 */
using System;
using SaiNode.Schema.SD;
using System.Drawing;

namespace Zalvazo.ViewData
{
    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemEventArgs(Band band, Rectangle rect)
        {
            this.m_band = band;
            this.m_rect = rect;
        }

        public MenuItemEventArgs(ControlButton control, Rectangle rect)
        {
            this.m_control = control;
            this.m_rect = rect;
        }

        /// <summary>
        /// Only Direction.Up or Direction.Down stores the directional, in the matching property;
        /// any other direction leaves both null and keeps just the rectangle.
        /// </summary>
        public MenuItemEventArgs(Directional directional, Direction direction, Rectangle rect)
        {
            switch (direction)
            {
                case Direction.Up:
                    this.m_directionalUp = directional;
                    break;

                case Direction.Down:
                    this.m_directionalDown = directional;
                    break;

                default:
                    break;
            }

            this.m_rect = rect;
        }

        /// <summary>
        /// The fallback pair is stored apart from Band, so Band stays null in this case.
        /// </summary>
        public MenuItemEventArgs(Bands bands, Band band, Rectangle rect)
        {
            this.m_fallbackBands = bands;
            this.m_fallbackBand = band;
            this.m_rect = rect;
        }

        public Band Band
        {
            get 
            { 
                return this.m_band; 
            }
        }

        public ControlButton Control
        {
            get
            {
                return this.m_control;
            }
        }

        public Rectangle WorkingRectangle
        {
            get { return this.m_rect; }
        }

        public Directional DirectionalUp
        {
            get { return this.m_directionalUp; }
        }

        public Directional DirectionalDown
        {
            get { return this.m_directionalDown; }
        }

        public Bands FallbackBands
        {
            get { return this.m_fallbackBands; }
        }

        public Band FallbackBand
        {
            get { return this.m_fallbackBand; }
        }

        private Band m_band;
        private ControlButton m_control;
        private Rectangle m_rect;
        private Directional m_directionalUp;
        private Directional m_directionalDown;
        private Bands m_fallbackBands;
        private Band m_fallbackBand;
    }
}

/*
 * Carries a command action together with the one menu target it applies to: a band, a control
 * button, an up or down directional, or a fallback band pair. Each constructor fills the command
 * action plus only its own target fields, leaving the other targets null. Handlers tell the cases
 * apart by which getter returns non-null.
 */
using System;
using SaiNode.Schema.SD;
using SDC = SaiNode.Schema.SD;

namespace Zalvazo.ViewData
{
    public class MenuItemAssignCommandEventArgs : System.EventArgs
    {
        #region Fields

        /// <summary>
        /// Written only by the constructors and exposed through getter-only properties, so they
        /// cannot change after construction.
        /// </summary>
        private Band m_band;
        private ControlButton m_control;
        private Directional m_directionalUp;
        private Directional m_directionalDown;
        private CommandAction m_commandAction;
        private Bands m_fallbackBands;
        private Band m_fallbackBand;

        #endregion

        #region Structors

        public MenuItemAssignCommandEventArgs(Band band, CommandAction commandAction)
        {
            m_band = band;
            m_commandAction = commandAction;
        }

        public MenuItemAssignCommandEventArgs(ControlButton control, CommandAction commandAction)
        {
            m_control = control;
            m_commandAction = commandAction;
        }

        /// <summary>
        /// Direction picks which directional field is set; any value other than Up or Down leaves
        /// both null while still storing the command action.
        /// </summary>
        public MenuItemAssignCommandEventArgs(Directional directional, Direction direction, CommandAction commandAction)
        {
            m_commandAction = commandAction;
            switch (direction)
            {
                case Direction.Up:
                    m_directionalUp = directional;
                    break;
                case Direction.Down:
                    m_directionalDown = directional;
                    break;
            }
        }

        /// <summary>
        /// Stored apart from m_band, so BandData stays null for this case.
        /// </summary>
        public MenuItemAssignCommandEventArgs(Bands bands, Band band, CommandAction commandAction)
        {
            m_fallbackBands = bands;
            m_fallbackBand = band;
            m_commandAction = commandAction;
        }

        #endregion

        #region Properties

        public Band BandData
        {
            get { return m_band; }
        }

        public ControlButton CellControl
        {
            get { return m_control; }
        }

        public CommandAction CommandAction
        {
            get { return m_commandAction; }
        }

        public Directional DirectionalUp
        {
            get { return m_directionalUp; }
        }

        public Directional DirectionalDown
        {
            get { return m_directionalDown; }
        }

        public Bands FallbackBands
        {
            get { return m_fallbackBands; }
        }

        public Band FallbackBand
        {
            get { return m_fallbackBand; }
        }

        #endregion
    }
}

/*
 * Hosts the band editor as an in-place edit whose results are written back to a programmable
 * control. Finishing the editor asks the manager to close it, marked cancelled when the edit was
 * not confirmed. Saving swaps the control's Bands child for the editor's Bands.
 */
using System;
using System.Collections.Generic;
using SaiInplaceEdit;
using SaiEdit;
using SaiNode.Schema.SD;
using SaiNode;
using SaiEdit.Utils;

namespace Zalvazo.ViewData
{
    public class InplaceBandEditor : BandedEditor, IInplaceEdit
    {
        private Notifications Notifications;
        ICloseInplaceEdits m_inplaceManager;
        ControlProgrammable m_editedControl;

        public InplaceBandEditor( Notifications notify )
        {
            Notifications = notify;
            // Either outcome closes through the manager, so SetManager or InplaceManager must be
            // set before the edit finishes.
            InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>( InplaceBandEditor_InplaceFinished );
        }

        public ControlProgrammable EditedControl
        {
            get
            {
                return m_editedControl;
            }
            set
            {
                m_editedControl = value;
            }
        }

        #region IInplaceEdit
        public void CloseInplaceEditor( bool cancelled )
        {
            Parent.Controls.Remove( this );
            Dispose();
        }

        /// <summary>
        /// The old Bands child is detached before the editor's one is attached. With no
        /// EditedControl nothing happens; with a null editor Bands, the old child is removed and
        /// nothing replaces it.
        /// </summary>
        public void SaveInplaceEdits()
        {
            ControlProgrammable owner = this.EditedControl;
            if (null != owner)
            {
                Bands band = owner.FindChild( Bands.StaticTag ) as Bands;
                if (null != band)
                {
                    band.Parent = null;
                }

                band = Bands;
                if (null != band)
                {
                    band.Parent = owner;
                    Notifications.CallDataChanged( band );
                }
            }
        }

        /// <summary>
        /// Unlike the InplaceManager setter, this rejects null.
        /// </summary>
        public void SetManager( InplaceEditManager manager )
        {
            if ( null == manager )
            {
                throw new ArgumentNullException( "manager" );
            }
            m_inplaceManager = manager;
        }

        public ICloseInplaceEdits InplaceManager
        {
            get
            {
                return m_inplaceManager;
            }
            set
            {
                m_inplaceManager = value;
            }
        }
        #endregion

        #region GUI
        private void InplaceBandEditor_InplaceFinished( object sender, InplaceEditFinishedEventArgs e )
        {
            m_inplaceManager.Close( !e.Oked );
        }
        #endregion
    }
}

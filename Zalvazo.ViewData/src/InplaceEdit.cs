/*
 * Supplies the in-place editors for command names, shift names, shift fallbacks and simple action
 * commands. Each editor is filled from its target when it is created or assigned, and
 * SaveInplaceEdits writes changes back, raising a data-changed notification only when something
 * changed. The fallback list tries each candidate as the fallback and checks for a clash before
 * offering it. The command editor either moves action blocks into an existing command or registers
 * a new command and links it to a button, band or directional.
 */
using System;
using System.Collections.Generic;
using Zalvazo.ViewData;
using System.Windows.Forms;
using SaiInplaceEdit;
using SaiNode.Schema.SD;
using SaiEdit;
using SaiNode;
using SaiEdit.Utils;
using Zalvazo.ProfileControl;

namespace Zalvazo.ViewData
{
    class InplaceEditCommandName : InplaceEditBox
    {
        private Notifications Notifications;

        public InplaceEditCommandName( Notifications Notify )
        {
            Notifications = Notify;
        }
        private Command m_cmd;

        /// <summary>
        /// Empty text is ignored, which keeps the old name; Cmnd must have been set before saving.
        /// </summary>
        public override void SaveInplaceEdits()
        {
            if ( ( m_cmd.Name != Text ) && ( !String.IsNullOrEmpty( Text ) ) )
            {
                m_cmd.Name = Text;
                Notifications.CallDataChanged( m_cmd );
            }
        }

        public Command Cmnd
        {
            set
            {
                if ( null == value )
                {
                    throw new ArgumentNullException( "value" );
                }
                m_cmd = value;
                Text = m_cmd.Name;
            }
        }
    }

    class InplaceEditFallbackList : InplaceDropList
    {
        private Notifications Notifications;
        Shift m_shift;
        readonly Shift m_noFallback = Shift.CreateNode( null );

        /// <summary>
        /// When the shift's Guid is not empty, the first item is a No fallback entry carrying the
        /// shift's own Guid, so choosing it sets the shift's fallback to itself.
        /// </summary>
        public InplaceEditFallbackList( Shift shift, ShiftList shiftList, Notifications Notify )
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Notifications = Notify;
            DisplayMember = string.Empty;
            m_shift = shift;
            if ( shift.Guid != Guid.Empty )
            {
                m_noFallback.Name = Pr0fileEditorForms.Localize.NoFallback;
                m_noFallback.Guid = shift.Guid;
                Items.Add( m_noFallback );
            }

            // Now add all the others
            foreach ( Base child in shiftList )
            {
                Shift testIt = child as Shift;
                if ( null != testIt )
                {
                    // The shift itself and its current fallback are skipped. Each other shift is
                    // tried as the fallback, fallbacks are recomputed, and it is listed only if no
                    // shift-state clash results; the original fallback is then restored and
                    // recomputed.
                    if ( !( object.ReferenceEquals( shift, testIt ) )
                        && ( shift.Fallback != testIt.Guid ) )
                    {
                        // Clear before assigning in case it is one of the shifts used as invariants
                        Guid currentFallback = shift.Fallback;
                        shift.Fallback = testIt.Guid;

                        ShiftList.UpdateFallbacks( shiftList );

                        if ( !ProfileOperations.ShiftStateClash( shiftList ) )
                        {
                            Items.Add( testIt );
                        }

                        shift.Fallback = currentFallback;
                        ShiftList.UpdateFallbacks( shiftList );
                    }
                }
            }

            // No item starts selected, so saving without a choice changes nothing.
            SelectedIndex = -1;
        }

        public override void SaveInplaceEdits()
        {
            Shift shift = SelectedItem as Shift;
            if ( null != shift )
            {
                // Picking the fallback the shift already has raises no notification.
                if ( m_shift.Fallback != shift.Guid )
                {
                    m_shift.Fallback = shift.Guid;

                    Notifications.CallDataChanged( m_shift );
                }
            }
        }
    }

    class InplaceEditShiftName : InplaceEditBox
    {
        private Notifications Notifications;

        public InplaceEditShiftName( Notifications Notify )
        {
            Notifications = Notify;
        }
        private Shift m_shift;

        public override void SaveInplaceEdits()
        {
            // A cleared name is replaced by the localized unnamed text rather than leaving the
            // shift nameless, and the editor's Text then shows that replacement.
            if ( m_shift.Name != Text )
            {
                if ( string.IsNullOrEmpty( Text ) )
                {
                    Text = Pr0fileEditorForms.Localize.ShiftstateUnnamed;
                }

                m_shift.Name = Text;

                Notifications.CallDataChanged( m_shift );
            }
        }

        public Shift Shift
        {
            set
            {
                if ( null == value )
                {
                    throw new ArgumentNullException( "value" );
                }
                m_shift = value;
                Text = m_shift.Name;
            }
        }
    }

    /// <summary>
    /// Edits a simple action command for a button, a band or one direction of a directional;
    /// whichever constructor is used sets exactly one of those targets.
    /// </summary>
    class InplaceEditSimpleCommand : ActionCommandEditor, IInplaceEdit
    {
        private Notifications Notifications;

        public void CloseInplaceEditor( bool cancelled )
        {
            Parent.Controls.Remove( this );
            Dispose();
        }

        /// <summary>
        /// Nothing is written unless the editor is dirty. With an existing command, its
        /// ActionBlocks are replaced by those of the editor's Command; otherwise the editor's
        /// Command becomes a new entry in the command list and is linked to the target.
        /// </summary>
        public void SaveInplaceEdits()
        {
            if ( Dirty )
            {
                Command cmd = Command;
                if ( null != m_currentCommand )
                {
                    // We need to move around any ActionBlocks
                    List<Base> blocks = new List<Base>();
                    // Blocks are gathered into a list before reparenting, so children are not
                    // moved while ForEach walks them. The first pass detaches the current
                    // command's blocks, and the second moves the edited ones under it.
                    m_currentCommand.ForEach( delegate( Base child )
                    {
                        ActionBlock block = child as ActionBlock;
                        if ( null != block )
                        {
                            blocks.Add( block );
                        }
                    } );

                    blocks.ForEach( delegate( Base child )
                    {
                        child.Parent = null;
                    } );

                    blocks.Clear();

                    cmd.ForEach( delegate( Base child )
                    {
                        ActionBlock block = child as ActionBlock;
                        if ( null != block )
                        {
                            blocks.Add( block );
                        }
                    } );

                    blocks.ForEach( delegate( Base child )
                    {
                        child.Parent = m_currentCommand;
                    } );
                }
                else
                {
                    // A new command gets a generated name and a fresh Guid, and it is added to the
                    // command list before any target refers to it.
                    cmd.Name = CellBase.NextNewCommandName( m_commandlist );
                    cmd.Guid = Guid.NewGuid();
                    cmd.Parent = m_commandlist;
                    if ( null != m_button )
                    {
                        m_button.AssignCommand( cmd, true );
                    }
                    else if ( null != m_band )
                    {
                        // The band refers to the command by Guid, and the nearest
                        // ControlProgrammable ancestor is switched to the Programmed role; the
                        // search stops at the first one found.
                        m_band.Command = cmd.Guid;
                        Base parent = null;
                        for ( parent = m_band.Parent; null != parent; parent = parent.Parent )
                        {
                            ControlProgrammable cp = parent as ControlProgrammable;
                            if ( null != cp )
                            {
                                cp.RoleType = PersistRole.EnumRoleType.Programmed;
                                break;
                            }
                        }
                    }
                    else if ( null != m_directional )
                    {
                        // When m_direction is true the command goes to Up, otherwise to Down; the
                        // nearest ControlProgrammable ancestor then becomes Directional.
                        if ( m_direction )
                        {
                            m_directional.Up = cmd.Guid;
                        }
                        else
                        {
                            m_directional.Down = cmd.Guid;
                        }

                        Base parent = null;
                        for ( parent = m_directional.Parent; null != parent; parent = parent.Parent )
                        {
                            ControlProgrammable cp = parent as ControlProgrammable;
                            if ( null != cp )
                            {
                                cp.RoleType = PersistRole.EnumRoleType.Directional;
                                break;
                            }
                        }
                    }
                }
                // The command is always reported, followed by whichever single target this editor
                // was built for.
                Notifications.CallDataChanged( cmd );
                if ( null != m_button )
                {
                    Notifications.CallDataChanged( m_button );
                }
                else if ( null != m_band )
                {
                    Notifications.CallDataChanged( m_band );
                }
                else if ( null != m_directional )
                {
                    Notifications.CallDataChanged( m_directional );
                }
            }
        }

        private CommandList m_commandlist;
        private ControlButton m_button;
        private Band m_band;
        private Directional m_directional;
        private bool m_direction;
        private CommandAction m_currentCommand;

        /// <summary>
        /// Must be called before the edit finishes, since the finished handler closes through this
        /// manager.
        /// </summary>
        public void SetManager( InplaceEditManager manager )
        {
            if ( null == manager )
            {
                throw new ArgumentNullException( "manager" );
            }
            m_inplaceManager = manager;
        }

        private ICloseInplaceEdits m_inplaceManager;

        public InplaceEditSimpleCommand( CommandList commandlist, CommandAction currentCommand, ControlButton button, Notifications Notify )
        {
            m_commandlist = commandlist;
            m_currentCommand = currentCommand;
            m_button = button;
            Notifications = Notify;
            InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>( InplaceEditSimpleCommand_InplaceFinished );
        }

        public InplaceEditSimpleCommand( CommandList commandlist, CommandAction currentCommand, Band band, Notifications Notify )
        {
            m_commandlist = commandlist;
            m_currentCommand = currentCommand;
            m_band = band;
            Notifications = Notify;
            InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>( InplaceEditSimpleCommand_InplaceFinished );
        }

        public InplaceEditSimpleCommand( CommandList commandlist, CommandAction currentCommand, Directional directional, bool direction, Notifications Notify )
        {
            m_commandlist = commandlist;
            m_currentCommand = currentCommand;
            m_directional = directional;
            m_direction = direction;
            Notifications = Notify;
            InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>( InplaceEditSimpleCommand_InplaceFinished );
        }

        /// <summary>
        /// An OK finish closes without cancelling; any other finish closes as cancelled.
        /// </summary>
        private void InplaceEditSimpleCommand_InplaceFinished( object sender, SaiEdit.Utils.InplaceEditFinishedEventArgs e )
        {
            if ( e.Oked )
            {
                m_inplaceManager.Close( false );
            }
            else
            {
                m_inplaceManager.Close( true );
            }
        }
    }
}

/*
 * Shows the commands of a command list that are not in use and lets the user remove them. On
 * construction the list view is filled with each direct Command child whose Guid is missing from
 * ProfileOperations.UsedCommandGuids. Each row is placed in one of five groups chosen by its
 * command kind. Delete Selected and Delete All only take rows out of the view and queue them. The
 * commands are detached from their parent only when OK is pressed, which then raises one
 * data-changed notification for the list and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalvazo.ViewData;
using SaiNode.Schema.SD;
using SaiNode;
using Pr0fileEditorForms;
using Zalvazo.ProfileControl;
using System.Linq;

namespace Zalvazo.ViewData
{
    class DeleteUnusedCommandDlg : UnusedCommandDialog
    {
        private Dictionary<Guid, int> m_usedCommands = new Dictionary<Guid,int>();
        /// <summary>
        /// Rows queued for deletion; their Tag holds the Command to detach when OK is pressed.
        /// </summary>
        private List<ListViewItem> m_delmes = new List<ListViewItem>();
        private Notifications Notifications;
        private Profile m_profile;
        private CommandList m_commandlist;

        private EnumNodes m_enumBands;

        private int m_nextUsedIndex;

        /// <summary>
        /// The list view is filled before the button handlers are attached, using the profile and
        /// command list passed here.
        /// </summary>
        public DeleteUnusedCommandDlg(Profile profile, CommandList commandlist, Notifications Notify)
        {
            m_profile = profile;
            m_commandlist = commandlist;
            this.Notifications = Notify;
            FillListView();
        
            this.ButtonDeleteAll.Click += new EventHandler(ButtonDeleteAll_Click);
            this.ButtonDeleteSelected.Click += new EventHandler(ButtonDeleteSelected_Click);
            this.ButtonOk.Click += new EventHandler(ButtonOk_Click);
        }

        private void FillListView()
        {
            this.ListView.Clear();

            // add the groups to the listview
            List<string> strs = new List<string>();
           
            // Group order matters: CommandImageIndex returns positions in this list, and the fill
            // loop below looks the group up by that same number.
            strs.Add("Key Presses");
            strs.Add("Macros");
            strs.Add("Advanced Commands");
            strs.Add("Cycle Commands");
            strs.Add("Temporal Commands");

            foreach (var txt in strs)
            {
                this.ListView.Groups.Add(new ListViewGroup(txt));
            }

            Command c;
            ListViewItem lv;

            // Fetched once, so every command is checked against the same set of used Guids.
            List<Guid> IDs = ProfileOperations.UsedCommandGuids();

            foreach (Base child in m_commandlist)
            {
                c = child as Command;
                if (c != null)
                {
                    if (!IDs.Contains(c.Guid))
                    {
                        lv = new ListViewItem();
                        lv.Tag = c;
                        lv.Text = c.Name;
                        // The image index doubles as the group index, so a row with index 0 lands
                        // in Key Presses and one with index 4 in Temporal Commands.
                        lv.ImageIndex = CommandImageIndex(c);
                        lv.Group = this.ListView.Groups[lv.ImageIndex];
                        this.ListView.Items.Add(lv);
                    }
                }
            }
        }

        /// <summary>
        /// Selected rows whose Tag is a Command are queued first and taken out of the view in a
        /// second pass, so the selection being enumerated is not changed mid-loop. With no
        /// selection nothing happens.
        /// </summary>
        void ButtonDeleteSelected_Click(object sender, EventArgs e)
        {
            if (this.ListView.SelectedItems.Count > 0)
            {
                Command c;
                foreach (ListViewItem li in this.ListView.SelectedItems)
                {
                    c = li.Tag as Command;
                    if (c != null)
                    {
                        m_delmes.Add(li);
                    }
                }

                foreach (ListViewItem li in m_delmes)
                {
                    this.ListView.Items.Remove(li);
                }                
            }
        }

        /// <summary>
        /// Same two-pass pattern over every row in the view; the commands stay in the command list
        /// until OK.
        /// </summary>
        void ButtonDeleteAll_Click(object sender, EventArgs e)
        {
            Command c;

            foreach (ListViewItem li in this.ListView.Items)
            {
                c = (li.Tag as Command);
                if (c != null)
                {
                    m_delmes.Add(li);
                }
            }

            foreach (ListViewItem li in m_delmes)
            {
                this.ListView.Items.Remove(li);
            }
        }

        /// <summary>
        /// Detaches each queued command by clearing its Parent, then raises data-changed once for
        /// the whole command list rather than once per command. Only this handler detaches
        /// commands; the delete buttons alone leave the command list untouched.
        /// </summary>
        void ButtonOk_Click(object sender, EventArgs e)
        {
            Command c;
            foreach (ListViewItem li in m_delmes)
            {
                c = li.Tag as Command;
                if (c != null)
                {
                    c.Parent = null;
                }
            }
            Notifications.CallDataChanged(this.m_commandlist);

            this.Close();
        }

        /// <summary>
        /// Maps a command to both its image and its group. A simple CommandAction returns 0 when
        /// its first key block plays back on KeyUp and 1 for any other playback type. A non-simple
        /// CommandAction returns 2, CommandCycle 3 and CommandTemporal 4. A simple action with no
        /// key block, or any other command type, falls through to 3.
        /// </summary>
        static int CommandImageIndex(Command command)
        {
            int image = 3;

            CommandAction ca = command as CommandAction;
            if (ca != null)
            {
                if (CommandOperations.IsSimpleCommand(ca))
                {
                    // Only the first ActionBlock of type KeyBlock decides the result; later blocks
                    // are not looked at.
                    foreach (Base child in command)
                    {
                        ActionBlock ab = child as ActionBlock;
                        if (ab != null)
                        {
                            if (ab.BlockType == ActionBlock.EnumBlockType.KeyBlock)
                            {
                                return ab.PlaybackType == ActionBlock.EnumPlaybackType.KeyUp ? 0 : 1;
                            }
                        }
                    }
                }
                else
                {
                    return 2;
                }
            }
            else if (command is CommandCycle)
            {
                return 3;
            }
            else if (command is CommandTemporal)
            {
                return 4;
            }
            return image;
        }

        SaiNode.EnumNodesState FindCommandsInShiftsAndBands(Base node)
        {
            if (node is Shift)
            {
                foreach (Base child in node)
                {
                    ShiftCommand sc = child as ShiftCommand;
                    if (sc != null)
                    {
                        if (!m_usedCommands.ContainsKey(sc.Command))
                        {
                            m_usedCommands.Add(sc.Command, m_nextUsedIndex++);
                        }
                    }
                }
            }
            else if (node is ControlMiniStick)
            {
                foreach (Base child in node)
                {
                    FindCommandsInShiftsAndBands(child);
                }
            }
            else if (node is ControlAxis)
            {
                // enum the bands
                EnumRoleBands(node);

                // the control could also have up/down directionals assigned
                Directional d = node.FindChild(Directional.StaticTag) as Directional;
                if (d != null)
                {
                    if (d.Up != Guid.Empty)
                    {
                        if (!m_usedCommands.ContainsKey(d.Up))
                        {
                            m_usedCommands.Add(d.Up, m_nextUsedIndex++);
                        }                       
                    }

                    if (d.Down != Guid.Empty)
                    {
                        if (!m_usedCommands.ContainsKey(d.Down))
                        {
                            m_usedCommands.Add(d.Down, m_nextUsedIndex++);
                        }
                    }
                }
            }
            else if (node is ControlButton)
            {
                EnumRoleBands(node);
            }
            else if (node is ControlHat)
            {
                EnumRoleBands(node);
            }

            return EnumNodesState.eContinue;
        }

        private void EnumRoleBands(Base node)
        {
            EnumBands.Enum(node, new EnumNodesProc(EnumStartBand), "bands/band");
        }

        EnumNodesState EnumStartBand(Base node)
        {
            Band _band = node as Band;
            if (_band != null)
            {
                if (!m_usedCommands.ContainsKey(_band.Command))
                {
                    m_usedCommands.Add(_band.Command, m_nextUsedIndex++);
                }
            }

            return EnumNodesState.eContinue;
        }

        EnumNodesState FindCommandsInOtherCommands(Base node)
        {
            return EnumNodesState.eContinue;
        }

        /// <summary>
        /// We don't want to create the EnumNodes object until we for sure
        /// need to, so lazy create it.
        /// </summary>
        EnumNodes EnumBands
        {
            get
            {
                if (m_enumBands == null)
                {
                    m_enumBands = new EnumNodes();
                }
                return m_enumBands;
            }
        }
    }
}

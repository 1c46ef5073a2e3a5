/*
 * Builds menu entries for picking an action command and attaches commands to a profile command
 * list. Menu items come from two sources in turn, the assigned CommandList and then the current
 * seed's command list. A command whose Guid is already listed is skipped, so the first source
 * wins. The items are sorted by name before they go into a ContextMenuStrip, and each carries its
 * CommandAction in Tag and the caller's click handler. A Notifications object, held in a static
 * field shared by every instance, is told when a command is moved into the list.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using SaiNode;
using SaiNode.Schema.SD;
using Zalvazo.DeviceSeeds;

namespace Zalvazo.ViewData
{
    public class CommandListEditor
    {
        /// <summary>
        /// Static, so every constructor call overwrites it for all instances; the lazily created
        /// Instance uses whatever value is stored at the moment it is built.
        /// </summary>
        static Notifications Notifications = null;
        private static CommandListEditor s_instance;

        public CommandListEditor(Notifications notify)
        {
            Notifications = notify;
        }

        /// <summary>
        /// Created on first access only; later constructor calls make separate objects but still
        /// replace the shared Notifications that this one uses too.
        /// </summary>
        public static CommandListEditor Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new CommandListEditor(Notifications);
                }
                return s_instance;
            }
        }

        private CommandList m_commandList;
        public CommandList CommandList
        {
            get
            {
                return m_commandList;
            }
            set
            {
                m_commandList = value;
            }
        }

        /// <summary>
        /// Attaching is done by setting the command's Parent. Nothing happens for a null command,
        /// when no CommandList is assigned, or when the command already belongs to it, and only an
        /// actual move raises data-changed on the list.
        /// </summary>
        public void AddCommandToCommandList(Base command)
        {
            if (command == null) 
            {
                return;
            }

            if (CommandList != null && command.Parent != CommandList)
            {
                command.Parent = CommandList;
                Notifications.CallDataChanged(CommandList);
            }
        }

        public void AddCommandsTo(Command currentCommand, EventHandler menuItemClickHandler, 
            ref ContextMenuStrip menu)
        {
            // Stays null when neither source holds an action command, in which case the menu is
            // left unchanged.
            List<ToolStripMenuItem> items = null;

            AddCommandsTo(currentCommand, menuItemClickHandler, ref items);

            if (items != null)
            {
                // Case-sensitive comparison (ignoreCase is false) under the current UI culture, so
                // the order follows the user's language.
                items.Sort(delegate(ToolStripMenuItem lhs, ToolStripMenuItem rhs) 
                {
                    return String.Compare(lhs.Text, rhs.Text, false, System.Threading.Thread.CurrentThread.CurrentUICulture);
                });

                foreach (ToolStripMenuItem item in items)
                {
                    menu.Items.Add(item);
                }
                // Only empties the local list; the items themselves remain in the menu.
                items.Clear();
            }
        }

        public void AddCommandsTo(Command currentCommand, EventHandler menuItemClickHandler,
            ref List<ToolStripMenuItem> list)
        {
            // list may be null on entry and is created when the first action command is found;
            // entries already in it count as duplicates, so their Guids are not added again.
            if (menuItemClickHandler == null)
            {
                throw new ArgumentNullException("menuItemClickHandler");
            }
 
            // First add commands from the Profile Command List
            CommandList commandlist = CommandList;
            if (commandlist != null)
            {
                AddCommandsFrom(commandlist, currentCommand, menuItemClickHandler, ref list);               
            }

            // The seed list is read after the profile list, so for a Guid present in both the menu
            // shows the profile's command and its name.
            commandlist = Seeds.Instance.CurSeed.CommandList;
            if (commandlist != null)
            {
                // Then add commands from the Device Manager Seed Command List, which will not include any
                // command already added.
                AddCommandsFrom(commandlist, currentCommand, menuItemClickHandler, ref list);
            }
        }

        /// <summary>
        /// Only direct children of the list that are CommandAction become items. Each candidate is
        /// compared by Guid against every item collected so far, from either source, so the work
        /// grows with both counts.
        /// </summary>
        static void AddCommandsFrom(CommandList commandlist, Command currentCommand, EventHandler menuItemClickHandler,
            ref List<ToolStripMenuItem> list)
        {
            if (commandlist != null)
            {
                CommandAction actionCommand;
                Command command;
                Boolean bAlreadyAdded;
                ToolStripMenuItem menuItem;

                foreach (Base child in commandlist)
                {
                    actionCommand = child as CommandAction;
                    if (actionCommand != null)
                    {
                        if (list == null)
                        {
                            list = new List<ToolStripMenuItem>();
                        }

                        bAlreadyAdded = false;
                        foreach (ToolStripMenuItem item in list)
                        {
                            command = item.Tag as Command;
                            if (command.Guid == actionCommand.Guid)
                            {
                                bAlreadyAdded = true;
                                break;
                            }
                        }

                        if (!bAlreadyAdded)
                        {
                            menuItem = new ToolStripMenuItem();
                            menuItem.Text = actionCommand.Name;
                            menuItem.Tag = actionCommand;
                            menuItem.Click += menuItemClickHandler;
                            // The entry whose Guid matches the current command is shown checked;
                            // with a null current command no entry is checked.
                            if (currentCommand != null && actionCommand.Guid == currentCommand.Guid)
                            {
                                menuItem.CheckState = CheckState.Checked;
                            }
                            list.Add(menuItem);
                        }
                    }
                }
            }
        }
    }
}

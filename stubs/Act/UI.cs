// Act! SDK stand-in (not the real Act! SDK). Written from the add-on's call sites only.
// This file: the Act! application object an add-on is handed, with the part Act! itself plays as
// host (log on/off raising AfterLogon/BeforeLogoff, running a registered command by its URN,
// choosing the current view and records), command bars with their controls, and the view types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.UI.Core;
using Act.UI.LayoutDesigner;

namespace Act.UI
{
    public interface IPlugin
    {
        void OnLoad(ActApplication app);
        void OnUnLoad();
    }

    public delegate void CommandHandler(string urn);

    public interface IView { string InterfaceDisplayName(); }

    public class ActApplication
    {
        readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>();

        public ActApplication()
        {
            ActFramework = new ActFramework();
            CurrentView = new View("contactDetail");
        }

        public ActFramework ActFramework { get; }
        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;
        public Explorer Explorer { get; } = new Explorer();
        public UIEmailManager UIEmailManager { get; } = new UIEmailManager();
        public UILayoutDesignerManager UILayoutDesignerManager { get; } = new UILayoutDesignerManager();
        public ApplicationState ApplicationState { get; } = new ApplicationState();
        public IView CurrentView { get; private set; }
        public FormWindowState WindowState { get; set; }

        public void RegisterCommand(string urn, CommandHandler handler) { commands[urn] = handler; }
        public void RevokeCommand(string urn) { commands.Remove(urn); }

        /// <summary>The URNs of the commands registered now.</summary>
        public IEnumerable<string> RegisteredCommands { get { return commands.Keys; } }

        // ---- Host side: what Act! does around an add-on ----

        /// <summary>Logs on to the database held in the folder (created if missing; its name is the
        /// folder's name) as the user (created, with a contact record of their own, on first logon),
        /// then raises AfterLogon. The supplemental files go to "SupplementalFiles" in the folder.</summary>
        public void LogOn(string databaseFolder, string userName)
        {
            string full = Path.GetFullPath(databaseFolder).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(full);
            ActFramework.Open(full, Path.GetFileName(full), userName);
            AfterLogon?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raises BeforeLogoff, then logs off.</summary>
        public void LogOff()
        {
            BeforeLogoff?.Invoke(this, EventArgs.Empty);
            ActFramework.LogOff();
        }

        /// <summary>Runs the command registered under the URN, as a click on its menu item does;
        /// false when no command is registered under it.</summary>
        public bool RunCommand(string urn)
        {
            CommandHandler handler;
            if (!commands.TryGetValue(urn, out handler)) return false;
            handler(urn);
            return true;
        }

        /// <summary>Makes the view with this display name (e.g. "contactList", "companyList",
        /// "groupList", "OpportunityAllList") the current view.</summary>
        public void ShowView(string interfaceDisplayName) { CurrentView = new View(interfaceDisplayName); }
    }

    internal class View : IView
    {
        readonly string name;
        internal View(string name) { this.name = name; }
        public string InterfaceDisplayName() { return name; }
    }

    /// <summary>The record shown in each view and the current lookup list; the host sets them.</summary>
    public class ApplicationState
    {
        public Contact CurrentContact { get; set; }
        public ContactList CurrentContactList { get; set; }
        public Company CurrentCompany { get; set; }
        public CompanyList CurrentCompanyList { get; set; }
        public Group CurrentGroup { get; set; }
        public GroupList CurrentGroupList { get; set; }
        public Opportunity CurrentOpportunity { get; set; }
        public OpportunityList CurrentOpportunities { get; set; }
    }

    public class Explorer { public CommandBarCollection CommandBarCollection { get; } = new CommandBarCollection(); }

    /// <summary>Command bars by name; "MENU_COMMAND_BAR" (the menu bar) exists from the start.</summary>
    public class CommandBarCollection : IEnumerable
    {
        readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();
        internal CommandBarCollection() { Add("MENU_COMMAND_BAR"); }

        /// <summary>The bar with that name, or null.</summary>
        public CommandBar this[string barName] { get { CommandBar b; return barName != null && bars.TryGetValue(barName, out b) ? b : null; } }

        /// <summary>Host side: adds a command bar (e.g. a toolbar) under the name.</summary>
        public CommandBar Add(string barName) { var b = new CommandBar(barName); bars[barName] = b; return b; }

        public IEnumerator GetEnumerator() { return bars.Values.GetEnumerator(); }
    }

    public class UIEmailManager
    {
        internal UIEmailManager() { }
        public bool IsSystemsSetup() { throw new NotSupportedException(); }
        public bool ConfigurationVerification() { throw new NotSupportedException(); }
    }

    public class UILayoutDesignerManager
    {
        internal UILayoutDesignerManager() { }
        public LayoutFileInfo[] GetAvailableLayouts(LayoutType type) { throw new NotSupportedException(); }
        public LayoutFileInfo GetCurrentLayout(LayoutType type) { throw new NotSupportedException(); }
        public void SetCurrentLayout(LayoutFileInfo layout) { throw new NotSupportedException(); }
    }
}

namespace Act.UI.Core
{
    public class CommandBar
    {
        internal CommandBar(string name) { Name = name; }
        public string Name { get; }
        public CommandBarControls ControlCollection { get; } = new CommandBarControls();
        public void SuspendLayout() { }
        public void ResumeLayout() { }
    }

    public class CommandBarControls : IEnumerable
    {
        readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        /// <summary>The control with that command URN, searched through sub-items too; null if none.</summary>
        public CommandBarControl this[string urn] { get { return Find(controls, urn); } }

        static CommandBarControl Find(IEnumerable<CommandBarControl> items, string urn)
        {
            foreach (var c in items)
            {
                if (c.Command == urn) return c;
                var found = Find(c.subItems, urn);
                if (found != null) return found;
            }
            return null;
        }

        public void Add(CommandBarControl control) { controls.Add(control); }
        public void Remove(CommandBarControl control) { controls.Remove(control); }
        public IEnumerator GetEnumerator() { return controls.GetEnumerator(); }
    }

    public class CommandBarControl
    {
        internal readonly List<CommandBarControl> subItems = new List<CommandBarControl>();
        internal CommandBarControl(string text, string toolTip, string command) { Text = text; ToolTip = toolTip; Command = command; }

        public bool Enabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public string Command { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        /// <summary>The sub-items, or null when there are none.</summary>
        public CommandBarControl[] SubItems { get { return subItems.Count == 0 ? null : subItems.ToArray(); } }
        public void AddSubItem(CommandBarControl item) { subItems.Add(item); }
        public void AddSubItem(CommandBarControl item, int position) { subItems.Insert(Math.Max(0, Math.Min(position, subItems.Count)), item); }
        public void RemoveSubItem(CommandBarControl item) { subItems.Remove(item); }

        public enum ItemDisplayStyle { TextOnly, ImageOnly, ImageAndText }
        public enum CommandType { Default, Popup }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string text, string toolTip, object arg3, string command, Image image, Image largeImage, string category)
            : base(text, toolTip, command) { Category = category; }

        public CommandBarButton(string text, string toolTip, object arg3, string command, Image image, Image largeImage, ItemDisplayStyle style, bool beginGroup)
            : base(text, toolTip, command) { DisplayStyle = style; BeginGroup = beginGroup; }

        public string Category { get; }
        public bool BeginGroup { get; }
        public ItemDisplayStyle DisplayStyle { get; set; }
        public CommandType ControlType { get; set; }
        public bool Checked { get; set; }
    }
}

namespace Act.UI.LayoutDesigner
{
    public struct LayoutFileInfo { public string layoutName { get; set; } }
    public enum LayoutType { unknown, contact, company, group, opportunity }
}

/*
 * Wraps the host application's command bars, views and layout manager with helpers for a plugin.
 * They add, find, rename, enable, hide and remove menu items and toolbar buttons, add and select
 * tabs on a view, and switch layouts. Menu helpers find controls by command address in a command
 * bar keyed by a string-table entry; toolbar helpers take the bar name from the caller. The
 * constructor stores the application and publishes the instance through the static
 * CurrentApplication. Menu creation and removal pair RegisterCommand and RevokeCommand on the same
 * address. Tab helpers reach a view's tab control by reflection on a non-public field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Act.Framework.MutableEntities;
using Act.UI;
using Act.UI.Core;
using Act.UI.LayoutDesigner;

namespace IxviVex
{
    /// <summary>
    /// Builds on ActLibrary, whose constructor receives the framework taken from the application
    /// passed in, and adds user-interface helpers that all work through the stored application.
    /// </summary>
    public class ActUI : ActLibrary
    {
		/// <summary>
		/// These address and toolbar-name fields are public, static and not readonly. They are
		/// filled from the string table when the type is first used, so any code may reassign them
		/// later.
		/// </summary>
		public static string URN_OpportunityProductList = Strings.e6ehhpDAp(24414);

		public static string URN_Lookup_ByExample_Contact = Strings.e6ehhpDAp(25476);

		public static string CompanyDetailToolbar = Strings.e6ehhpDAp(25580);

		public static string ContactDetailToolbar = Strings.e6ehhpDAp(25628);

		public static string GroupDetailToolbar = Strings.e6ehhpDAp(25676);

		public static string OpportunityDetailToolbar = Strings.e6ehhpDAp(25720);

		public static string CompanyListToolbar = Strings.e6ehhpDAp(25776);

		public static string ContactListToolbar = Strings.e6ehhpDAp(25820);

		public static string GroupListToolbar = Strings.e6ehhpDAp(25864);

		public static string OpportunityListToolbar = Strings.e6ehhpDAp(25904);

        public static string URN_Menu = Strings.e6ehhpDAp(22680);

        public static string URN_GroupMenu = Strings.e6ehhpDAp(22752);

        public static string URN_GroupLookupMenu = Strings.e6ehhpDAp(22834);

        public static string URN_Lookup_ByExample_Groups = Strings.e6ehhpDAp(22928);

        public static string URN_DuplicateGroup = Strings.e6ehhpDAp(23044);

        public static string URN_CompanyMenu = Strings.e6ehhpDAp(23146);

        public static string URN_ContactFromCompany = Strings.e6ehhpDAp(23244);

        public static string URN_NewCompany = Strings.e6ehhpDAp(23378);

        public static string URN_NewDivision = Strings.e6ehhpDAp(23498);

        public static string URN_DuplicateCompany = Strings.e6ehhpDAp(23624);

        public static string URN_NewContact = Strings.e6ehhpDAp(23742);

        public static string URN_DuplicateContact = Strings.e6ehhpDAp(23836);

        public static string URN_OpportunityMenu = Strings.e6ehhpDAp(23942);

        public static string URN_NewOpportunity = Strings.e6ehhpDAp(24052);

        public static string URN_OpportunityLookupMenu = Strings.e6ehhpDAp(24192);

        public static string URN_OpportunityAddProduct = Strings.e6ehhpDAp(24298);

        public static string URN_DuplicateOpportunity = Strings.e6ehhpDAp(24548);

        public static string URN_ReportsMenu = Strings.e6ehhpDAp(24662);

        public static string URN_ScheduleMenu = Strings.e6ehhpDAp(24746);

        public static string URN_ToolsMenu = Strings.e6ehhpDAp(24834);

        public static string URN_EditReplace = Strings.e6ehhpDAp(24916);

        public static string URN_EditSwap = Strings.e6ehhpDAp(25020);

        public static string URN_EditCopy = Strings.e6ehhpDAp(25118);

        public static string URN_WriteMenu = Strings.e6ehhpDAp(25216);

        public static string URN_WriteEmail = Strings.e6ehhpDAp(25298);

        public static string URN_LookupMenu = Strings.e6ehhpDAp(25392);

        /// <summary>
        /// The application every helper below works through. It is set only by the constructor and
        /// is public, so outside code can also replace it.
        /// </summary>
        public Act.UI.ActApplication actapp;

        /// <summary>
        /// The base constructor runs first with actApplication.ActFramework, so a null
        /// actApplication throws before any field is set.
        /// </summary>
        public ActUI(Act.UI.ActApplication actApplication) : base(actApplication.ActFramework)
        {
            actapp = actApplication;
            // Each new instance overwrites the static property, so it always holds the most
            // recently constructed ActUI.
            CurrentApplication = this;
        }

        /// <summary>
        /// Static with a public setter, so callers can also assign or clear it directly.
        /// </summary>
        public static ActUI CurrentApplication { get; set; }

        public bool IsEmailConfigured()
        {
            // Only queries the email manager's state and returns its answer unchanged.
            return actapp.UIEmailManager.IsSystemsSetup();
        }

        public bool EnsureEmailConfigured()
        {
            // Returns the result of the email manager's verification call as is; whatever that
            // call does is left to the manager.
            return actapp.UIEmailManager.ConfigurationVerification();
        }

        public void EnableMenuItem(string urn, bool enabled = true)
        {
            // The indexer gives null for an address it does not know, so an unknown address
            // becomes a no-op instead of a NullReferenceException. Each access looks the bar up
            // again.
            if (actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21762)].ControlCollection[urn] != null)
            {
                actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21796)].ControlCollection[urn].Enabled = enabled;
            }
        }

        /// <summary>
        /// The default hides the item. Pass true to show it again; this changes IsVisible only, not
        /// Enabled.
        /// </summary>
        public void HideMenuItem(string urn, bool visible = false)
        {
            if (actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21830)].ControlCollection[urn] != null)
            {
                actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21864)].ControlCollection[urn].IsVisible = visible;
            }
        }

        public void TickMenuItem(string urn, bool isChecked = true)
        {
            // The control is cast to CommandBarButton, so an address that resolves to another
            // control type throws InvalidCastException rather than being skipped.
            if (actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21898)].ControlCollection[urn] != null)
            {
                ((CommandBarButton)actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21932)].ControlCollection[urn]).Checked = isChecked;
            }
        }

        public string GetParentURN(string urn)
        {
            // Keeps everything before the last separator. For an address A, separator, B,
            // separator, C the result is A, separator, B. With no separator, LastIndexOf gives -1
            // and Substring throws ArgumentOutOfRangeException.
            return urn.Substring(0, urn.LastIndexOf(Strings.e6ehhpDAp(21966)));
        }

        public bool ExistsMenuItem(string urn)
        {
            try
            {
                // Any exception during the lookup counts as "not found". The other menu helpers
                // let such exceptions propagate.
                return actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(21972)].ControlCollection[urn] != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a button directly to the bar's own control collection rather than under a parent,
        /// using menuCategory as the button's last constructor argument.
        /// </summary>
        public void CreateMenu(string urn, string menuText, CommandHandler onClick = null, bool includeSeparator = false, Image icon = null, string menuCategory = "Contact")
        {
            // Removing first also revokes the old handler, so re-creating an address replaces both
            // the control and its command instead of adding a second control.
            if (ExistsMenuItem(urn))
            {
                RemoveMenuItem(urn);
            }
            CommandBar commandBar = actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22006)];
            CommandBarButton commandBarButton = new CommandBarButton(menuText, menuText, null, urn, icon, icon, menuCategory);
            // The display style is always ImageAndText here, even when icon is null;
            // CreateMenuItem instead picks the style from the icon.
            commandBarButton.DisplayStyle = CommandBarControl.ItemDisplayStyle.ImageAndText;
            commandBarButton.ControlType = CommandBarControl.CommandType.Default;
            commandBarButton.Checked = false;
            if (onClick != null)
            {
                // The handler is registered under the same address the button carries as its
                // command. Without onClick the button is added with no handler of its own.
                actapp.RegisterCommand(urn, new CommandHandler(onClick));
            }
            try
            {
                commandBar.ControlCollection.Add(commandBarButton);
            }
            catch (Exception ex)
            {
                // A failed Add is reported in a message box that includes the address and the
                // exception text, and is then swallowed; the method returns normally either way.
                MessageBox.Show(Strings.e6ehhpDAp(22040) + urn + Environment.NewLine + Environment.NewLine + ex.Message, Strings.e6ehhpDAp(22088), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Returns true once the item is attached under its parent and false after any exception.
        /// The parent is resolved from the address, so the parent must be created before its
        /// children.
        /// </summary>
        public bool CreateMenuItem(string urn, string text, string tooltipText = "", CommandHandler onClick = null, bool hasSeparatorAbove = false, Image icon = null, bool isEnabled = true, int position = -1)
        {
            if (ExistsMenuItem(urn))
            {
                RemoveMenuItem(urn);
            }
            // The parent is found from the address itself, so the parent menu must already exist;
            // a null parent makes AddSubItem throw, which the catch below reports and turns into
            // false after revoking the command it registered.
            CommandBarControl commandBarControl = actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22110)].ControlCollection[GetParentURN(urn)];
            // The style follows the icon: TextOnly without one, ImageAndText with one.
            CommandBarControl.ItemDisplayStyle itemDisplayStyle = CommandBarControl.ItemDisplayStyle.TextOnly;
            if (icon != null)
            {
                itemDisplayStyle = CommandBarControl.ItemDisplayStyle.ImageAndText;
            }
            try
            {
                CommandBarButton commandBarButton = new CommandBarButton(text, tooltipText, null, urn, icon, icon, itemDisplayStyle, hasSeparatorAbove);
                if (onClick != null)
                {
                    actapp.RegisterCommand(urn, new CommandHandler(onClick));
                }
                // Any position of 0 or more inserts at that index among the parent's sub-items, so
                // 0 puts the item first. The default -1 appends it at the end.
                if (position > -1)
                {
                    commandBarControl.AddSubItem(commandBarButton, position);
                }
                else
                {
                    commandBarControl.AddSubItem(commandBarButton);
                }
                // EnableMenuItem only acts on a control the bar's collection returns for the
                // address, so disabling has to wait until the item has been attached.
                if (!isEnabled)
                {
                    EnableMenuItem(urn, isEnabled);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The command is revoked only when this call registered one, so the catch leaves
                // no handler behind for an item that was never attached.
                if (onClick != null)
                {
                    actapp.RevokeCommand(urn);
                }
                MessageBox.Show(ex.Message, ex.GetType().ToString());
                return false;
            }
        }

        /// <summary>
        /// Does nothing for an unknown address. Otherwise it revokes the command, detaches the
        /// control and, when toolbarName is given, removes the matching toolbar button as well.
        /// </summary>
        public void RemoveMenuItem(string urn, string toolbarName = null)
        {
            if (!ExistsMenuItem(urn))
            {
                return;
            }
            // The command is revoked before the control is detached, so the handler is gone even
            // if detaching later fails.
            actapp.RevokeCommand(urn);
            CommandBarControl commandBarControl = actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22144)].ControlCollection[urn];
            try
            {
                // Items created by CreateMenuItem sit under their parent. When the parent lookup
                // or RemoveSubItem throws, for example with no separator in the address or no
                // parent control, the fallback removes the control from the bar's top-level
                // collection, where CreateMenu puts its items.
                actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22178)].ControlCollection[GetParentURN(urn)].RemoveSubItem(commandBarControl);
            }
            catch
            {
                actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22212)].ControlCollection.Remove(commandBarControl);
            }
            // The command was already revoked above, so the toolbar removal uses its default of
            // not revoking again.
            if (!string.IsNullOrWhiteSpace(toolbarName))
            {
                RemoveToolbarItem(urn, toolbarName);
            }
        }

        /// <summary>
        /// Depth-first search by Command value over the bar's top-level controls and all their
        /// sub-items, returning the first match or null. Top-level controls are compared with urn
        /// exactly; nested ones through the helper below.
        /// </summary>
        public CommandBarControl GetMenuItemObject(string urn)
        {
            CommandBarControls commandBarControls = actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22246)].ControlCollection;
            foreach (CommandBarControl commandBarControl in commandBarControls)
            {
                if (commandBarControl.Command == urn)
                {
                    return commandBarControl;
                }
                if (commandBarControl.SubItems != null && commandBarControl.SubItems.Length != 0)
                {
                    CommandBarControl found = GetMenuItemObject(urn, commandBarControl.SubItems);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Recursive step of the search. The address is compared with trailing slashes removed, so
        /// "x/y/" matches a nested control whose Command is "x/y".
        /// </summary>
        private CommandBarControl GetMenuItemObject(string urn, CommandBarControl[] items)
        {
            if (items == null)
            {
                return null;
            }
            for (int i = 0; i < items.Length; i++)
            {
                CommandBarControl commandBarControl = items[i];
                if (commandBarControl.Command == urn.TrimEnd('/'))
                {
                    return commandBarControl;
                }
                if (commandBarControl.SubItems != null && commandBarControl.SubItems.Length != 0)
                {
                    CommandBarControl found = GetMenuItemObject(urn, commandBarControl.SubItems);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Direct indexer lookup on the bar. It is virtual so a subclass can change how items are
        /// found, and it returns null for an unknown address.
        /// </summary>
        public virtual CommandBarControl GetMenuItem(string urn)
        {
            if (actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22280)].ControlCollection[urn] == null)
            {
                return null;
            }
            return actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22314)].ControlCollection[urn];
        }

        /// <summary>
        /// Public form of the same depth-first search over a caller-supplied array. It trims
        /// trailing slashes from the address at every level and returns null for a null array.
        /// </summary>
        public CommandBarControl GetMenuItem(string URN, CommandBarControl[] items)
        {
            if (items == null)
            {
                return null;
            }
            for (int i = 0; i < items.Length; i++)
            {
                CommandBarControl commandBarControl = items[i];
                if (commandBarControl.Command == URN.TrimEnd('/'))
                {
                    return commandBarControl;
                }
                if (commandBarControl.SubItems != null && commandBarControl.SubItems.Length != 0)
                {
                    CommandBarControl found = GetMenuItem(URN, commandBarControl.SubItems);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Changes only the visible text; unlike RenameToolbarItem, the tooltip is left as it was.
        /// </summary>
        public void RenameMenuItem(string urn, string newText)
        {
            if (actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22348)].ControlCollection[urn] != null)
            {
                actapp.Explorer.CommandBarCollection[Strings.e6ehhpDAp(22382)].ControlCollection[urn].Text = newText;
            }
        }

        /// <summary>
        /// The toolbar is chosen by name. An unknown name, whose lookup would otherwise fail, is
        /// reported as false through the catch.
        /// </summary>
        public bool ExistsToolbarItem(string urn, string toolbarName)
        {
            try
            {
                return actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike ExistsToolbarItem there is no catch here, so an unknown toolbar name lets the
        /// exception reach the caller; an unknown address is just skipped.
        /// </summary>
        public void EnableToolBarButton(string urn, string toolbarName, bool isEnabled = true)
        {
            if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
            {
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].Enabled = isEnabled;
            }
        }

        /// <summary>
        /// Every exception is swallowed, so a missing toolbar or button is silently ignored.
        /// </summary>
        public void RenameToolBarButton(string urn, string toolbarName, string newText)
        {
            try
            {
                if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
                {
                    actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].Text = newText;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The default hides the button; pass true to show it. As in EnableToolBarButton, an
        /// unknown toolbar name is not caught.
        /// </summary>
        public void HideToolBarButton(string urn, string toolbarName, bool isVisible = false)
        {
            if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] != null)
            {
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Text and tooltip are set between SuspendLayout and ResumeLayout, so the bar lays itself
        /// out once after both changes. It returns early if the button is missing. Virtual so
        /// subclasses can override.
        /// </summary>
        public virtual void RenameToolbarItem(string urn, string toolbarName, string newText)
        {
            if (actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn] == null)
            {
                return;
            }
            actapp.Explorer.CommandBarCollection[toolbarName].SuspendLayout();
            actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].Text = newText;
            actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn].ToolTip = newText;
            actapp.Explorer.CommandBarCollection[toolbarName].ResumeLayout();
        }

        /// <summary>
        /// When the icon file is missing, the button is created with no image and TextOnly,
        /// ignoring the requested displayStyle. Image.FromFile keeps the file open for as long as
        /// the image lives.
        /// </summary>
        public bool CreateToolBarButton(string urn, string toolbarName, string text, string tooltipText, bool hasSeparatorOnLeft, string iconFilename, CommandBarControl.ItemDisplayStyle displayStyle)
        {
            if (File.Exists(iconFilename))
            {
                return CreateToolBarButton(urn, toolbarName, text, tooltipText, hasSeparatorOnLeft, Image.FromFile(iconFilename), displayStyle);
            }
            return CreateToolBarButton(urn, toolbarName, text, tooltipText, hasSeparatorOnLeft, (Image)null, CommandBarControl.ItemDisplayStyle.TextOnly);
        }

        /// <summary>
        /// Returns false only when the named toolbar does not exist. It neither removes an existing
        /// button with the same address nor registers a command, so any click handler has to be
        /// registered separately.
        /// </summary>
        public bool CreateToolBarButton(string urn, string toolbarName, string text, string tooltipText, bool hasSeparatorOnLeft = false, Image icon = null, CommandBarControl.ItemDisplayStyle displayStyle = CommandBarControl.ItemDisplayStyle.TextOnly)
        {
            CommandBar commandBar = actapp.Explorer.CommandBarCollection[toolbarName];
            if (commandBar == null)
            {
                return false;
            }
            CommandBarButton commandBarButton = new CommandBarButton(text, tooltipText, null, urn, icon, icon, displayStyle, hasSeparatorOnLeft);
            commandBar.ControlCollection.Add(commandBarButton);
            return true;
        }

        /// <summary>
        /// All exceptions are swallowed. The command stays registered unless revokeCommand is true,
        /// which lets RemoveMenuItem call this after it has already revoked the command itself.
        /// </summary>
        public void RemoveToolbarItem(string urn, string toolbarName, bool revokeCommand = false)
        {
            try
            {
                if (!ExistsToolbarItem(urn, toolbarName))
                {
                    return;
                }
                if (revokeCommand)
                {
                    actapp.RevokeCommand(urn);
                }
                CommandBarControl commandBarControl = actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection[urn];
                actapp.Explorer.CommandBarCollection[toolbarName].ControlCollection.Remove(commandBarControl);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A case-sensitive comparison of the current view's display name; false when there is no
        /// current view.
        /// </summary>
        public bool IsCurrentView(string ViewName)
        {
            if (actapp.CurrentView != null)
            {
                return actapp.CurrentView.InterfaceDisplayName() == ViewName;
            }
            return false;
        }

        /// <summary>
        /// Passes no tab name, so only position decides where the tab goes in the current view.
        /// </summary>
        public void AddTabTo_CurrentView(TabPage _TabPage, int position = -1, bool setPageActive = false)
        {
            AddTabTo_View(actapp.CurrentView, _TabPage, position, null, setPageActive);
        }

        /// <summary>
        /// Placement order: right after the first tab whose text equals afterTabNamed, else at
        /// position, else at the end. A null view or a missing tab control makes the call a no-op.
        /// </summary>
        public void AddTabTo_View(IView view, TabPage newTabPage, int position = -1, string afterTabNamed = null, bool setPageActive = false)
        {
            if (view == null)
            {
                return;
            }
            TabControl tabControl = GetTabControl(view);
            if (tabControl == null)
            {
                return;
            }
            // Example: with tabs X, Y, Z and afterTabNamed Y, the match is at 1 and the page is
            // inserted at 2. When no tab matches, placement falls through to position.
            if (!string.IsNullOrWhiteSpace(afterTabNamed))
            {
                for (int i = 0; i < tabControl.TabPages.Count; i++)
                {
                    if (tabControl.TabPages[i].Text == afterTabNamed)
                    {
                        tabControl.TabPages.Insert(i + 1, newTabPage);
                        return;
                    }
                }
            }
            // A position greater than the current tab count makes Insert throw
            // ArgumentOutOfRangeException.
            if (position > -1)
            {
                tabControl.TabPages.Insert(position, newTabPage);
            }
            else
            {
                tabControl.TabPages.Add(newTabPage);
            }
            if (setPageActive)
            {
                tabControl.SelectedTab = newTabPage;
            }
        }

        /// <summary>
        /// Removes the given page from the view's tab control; a null view or a missing tab control
        /// is ignored.
        /// </summary>
        public void RemoveTabFrom_View(IView view, TabPage tabPage)
        {
            if (view == null)
            {
                return;
            }
            TabControl tabControl = GetTabControl(view);
            if (tabControl != null)
            {
                tabControl.TabPages.Remove(tabPage);
            }
        }

        /// <summary>
        /// Selects the first tab whose text matches exactly and stops; no match leaves the
        /// selection unchanged.
        /// </summary>
        public void SetActiveTab(string tabName, IView view)
        {
            TabControl tabControl = GetTabControl(view);
            if (tabControl == null)
            {
                return;
            }
            foreach (TabPage tabPage in tabControl.TabPages)
            {
                if (tabPage.Text == tabName)
                {
                    tabControl.SelectedTab = tabPage;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null when the view has no tab control; otherwise it returns the text of the
        /// selected tab.
        /// </summary>
        public string GetActiveTabName(IView view)
        {
            TabControl tabControl = GetTabControl(view);
            if (tabControl == null)
            {
                return null;
            }
            return tabControl.SelectedTab.Text;
        }

        /// <summary>
        /// Reads a non-public instance field, named by a string-table entry, through reflection.
        /// The result is null when the field holds something that is not a TabControl. A view type
        /// lacking the field makes InvokeMember throw MissingFieldException, and a null view throws
        /// on GetType.
        /// </summary>
        public TabControl GetTabControl(IView view)
        {
            Type type = view.GetType();
            return type.InvokeMember(Strings.e6ehhpDAp(22416), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, view, new object[0]) as TabControl;
        }

        public TabPage GetTabPage(IView view, string tabName)
        {
            TabControl tabControl = GetTabControl(view);
            if (tabControl == null)
            {
                return null;
            }
            foreach (TabPage tabPage in tabControl.TabPages)
            {
                if (tabPage.Text == tabName)
                {
                    return tabPage;
                }
            }
            return null;
        }

        /// <summary>
        /// Like GetTabPage, but also reports the tab's index. pageIndex stays -1 when no tab
        /// matches or no tab control is found.
        /// </summary>
        public TabPage GetTabPageAndIndex(IView view, string tabName, out int pageIndex)
        {
            pageIndex = -1;
            // Reads the field by reflection itself rather than through GetTabControl, using its
            // own string-table entry for the field name.
            TabControl tabControl = view.GetType().InvokeMember(Strings.e6ehhpDAp(22428), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, view, new object[0]) as TabControl;
            if (tabControl == null)
            {
                return null;
            }
            for (int i = 0; i < tabControl.TabPages.Count; i++)
            {
                if (tabControl.TabPages[i].Text == tabName)
                {
                    pageIndex = i;
                    return tabControl.TabPages[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the layouts available for the given type by exact name, returning the first match
        /// or default(LayoutFileInfo) when none matches.
        /// </summary>
        public LayoutFileInfo GetLayoutInfo(LayoutType layoutType, string layoutName)
        {
            LayoutFileInfo[] layouts = actapp.UILayoutDesignerManager.GetAvailableLayouts(layoutType);
            foreach (LayoutFileInfo layoutFileInfo in layouts)
            {
                if (layoutFileInfo.layoutName == layoutName)
                {
                    return layoutFileInfo;
                }
            }
            return default(LayoutFileInfo);
        }

        /// <summary>
        /// Maps the current view's display name onto one of four layout types through string-table
        /// names. It then applies the named layout only if one exists for that type.
        /// </summary>
        public void ChangeLayout(string newLayoutName)
        {
            LayoutType layoutType = LayoutType.unknown;
            string viewName = actapp.CurrentView.InterfaceDisplayName();
            if (string.IsNullOrEmpty(viewName))
            {
                return;
            }
            if (viewName == Strings.e6ehhpDAp(22440))
            {
                layoutType = LayoutType.contact;
            }
            else if (viewName == Strings.e6ehhpDAp(22472))
            {
                layoutType = LayoutType.company;
            }
            else if (viewName == Strings.e6ehhpDAp(22504))
            {
                layoutType = LayoutType.group;
            }
            else if (viewName == Strings.e6ehhpDAp(22532))
            {
                layoutType = LayoutType.opportunity;
            }
            // Any view whose name matches none of the four entries leaves the layout untouched.
            if (layoutType == LayoutType.unknown)
            {
                return;
            }
            LayoutFileInfo[] layouts = actapp.UILayoutDesignerManager.GetAvailableLayouts(layoutType);
            foreach (LayoutFileInfo layoutInfo in layouts)
            {
                if (layoutInfo.layoutName == newLayoutName)
                {
                    // The current layout is compared first, so choosing the layout already in use
                    // does not call SetCurrentLayout again.
                    if (actapp.UILayoutDesignerManager.GetCurrentLayout(layoutType).layoutName != layoutInfo.layoutName)
                    {
                        actapp.UILayoutDesignerManager.SetCurrentLayout(layoutInfo);
                    }
                    // Returns at the first layout with the wanted name. When no layout has that
                    // name, the loop ends and nothing changes.
                    return;
                }
            }
        }

        /// <summary>
        /// Works only when the current view is a Form with an active control. It returns the
        /// display name of the field descriptor found from that control, or null at any failed
        /// step.
        /// </summary>
        public string GetActiveFieldName()
        {
            Form form = actapp.CurrentView as Form;
            if (form == null)
            {
                return null;
            }
            Control control = form.ActiveControl;
            if (control == null)
            {
                return null;
            }
            MutableEntityFieldDescriptor fieldDescriptorFromControl = GetFieldDescriptorFromControl(control);
            if (fieldDescriptorFromControl == null)
            {
                return null;
            }
            return fieldDescriptorFromControl.DisplayName;
        }

        /// <summary>
        /// Walks up the parent chain from the given control until a control's full type name equals
        /// a string-table entry, then reads a property named by another entry through
        /// Reflection.getProperty. Example: an active edit box inside a panel inside a matching
        /// control is resolved after two steps up. Reaching the top of the chain returns null.
        /// </summary>
        public MutableEntityFieldDescriptor GetFieldDescriptorFromControl(Control control)
        {
            if (control == null)
            {
                return null;
            }
            if (control.GetType().ToString() == Strings.e6ehhpDAp(22572))
            {
                return Reflection.getProperty(control, Strings.e6ehhpDAp(22646)) as MutableEntityFieldDescriptor;
            }
            return GetFieldDescriptorFromControl(control.Parent);
        }

        /// <summary>
        /// Descending maps to Descending; Ascending and None both fall to the default branch and
        /// give Ascending.
        /// </summary>
        public ListSortDirection SortOrder_to_ListSortDirection(SortOrder _SortOrder)
        {
            switch (_SortOrder)
            {
                case SortOrder.Descending:
                    return ListSortDirection.Descending;
                default:
                    return ListSortDirection.Ascending;
            }
        }
    }
}

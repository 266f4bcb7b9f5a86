/*
 * Adds a mail-merge plugin to the host application and builds its Write menu entries for each
 * logon session. OnLoad only subscribes to the logon and logoff events. The menus themselves, the
 * ActUI wrapper, the registration token and the MailMerge object are all created in
 * actapp_AfterLogon. Each menu command is routed to a handler that passes the work to the shared
 * MailMerge instance. actapp_BeforeLogoff removes those menus again so the next logon can rebuild
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using Act.Framework;
using Act.UI;
using IxviVex.OneClickMerge;
using IxviVex.Register;
using IxviVex.UI;

namespace IxviVex
{
	class ActPluginMain : IPlugin
	{
        /// <summary>
        /// UI wrapper for the current session; null before logon and after logoff, and set again on
        /// each logon.
        /// </summary>
        ActUI al;
        ActFramework actfwk;
        ActApplication actapp;
        /// <summary>
        /// Registration token loaded at logon, replaced when the Settings dialog returns a new one.
        /// </summary>
        Token registration;
        /// <summary>
        /// Shared merger created at logon; the menu handlers and the logoff cleanup all act through
        /// it.
        /// </summary>
        MailMerge ocmMerger;

        public void OnLoad(ActApplication actApp)
        {
            try
            {
                // Only event wiring happens here, because the UI and menus need a logged-on user
                // and are built in actapp_AfterLogon.
                actfwk = actApp.ActFramework;
              
                actapp = actApp;
                al = null;
                actapp.AfterLogon += actapp_AfterLogon;
                actapp.BeforeLogoff += actapp_BeforeLogoff;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + Environment.NewLine + Environment.NewLine + e.StackTrace, "OnLoad");
            }
        }
       private void actapp_BeforeLogoff(object sender, EventArgs e)
        {
            al.RemoveMenuItem(ActUI.URN_WriteMenu + "" + "Mail merge", null);

            // The merger may be null if actapp_AfterLogon failed before creating it, so its preset
            // menus are removed only when it exists.
            if (ocmMerger != null)
            {
                ocmMerger.RemoveSettingsTemplateMenus();
            }

            al = null;
        }
        private void actapp_AfterLogon(object sender, EventArgs e)
        {
            Image img = null;
            try
            {
                // A fresh ActUI is built on each logon, because logoff sets the field to null.
                this.al = new ActUI(actapp);
                // Create the Mail Merge menu 
                registration = Token.LoadToken("OneClickMerge");

                ocmMerger = new MailMerge(al);

                // The banner image is read from an application resource and shown only on the
                // first Mail merge menu entry.
                img = System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri("Images/banner.png", UriKind.Relative)).Stream);

                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Mail merge", "Mail merge", "", null, true, img);
                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Mail merge", "Mail merge", "", new CommandHandler(mnuMailMerge), false);
                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Mail merge", "Mail merge", "", new CommandHandler(mnuMailMerge), false);
                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Manage merge settings menu items", "Manage merge settings menu items", "", new CommandHandler(this.mnuManagePresets), true);
                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "New default settings template", "New default settings template", "", new CommandHandler(mnuNewTemplate), true);
                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Edit default settings template", "Default settings template", "", new CommandHandler(mnuEditTemplate), false);
                al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Settings", "Settings", "", new CommandHandler(mnuRegister), true);

                // The migrate command appears only when the template path holds at least one
                // old-format preset.
                if (Quotes4ActConvert.GetPresetCount(al.templatepath) > 0)
                    al.CreateMenuItem(ActUI.URN_WriteMenu + "" + "Migrate... (MailMerge to OneClickMerge)", "Migrate... (MailMerge to OneClickMerge)", "", new CommandHandler(this.mnuMigrate), true);
                // Preset menu entries are added after the fixed items, so they sit below them in
                // the Write menu.
                ocmMerger.AddPresetsToMenus();

                // Turns on keyboard interop between WPF and Windows Forms for the windows this
                // plugin opens from the host.
                System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "OnLoad");
            }
        }
	

        public void OnUnLoad()
        {
            actapp = null;
            actfwk = null;
            al = null;
        }

        private void mnuMailMerge(string urn)
        {
            try
            {
                // A URN containing the marker is treated as a preset entry; for such a URN both
                // values are flipped when passed to MergeDocument.
                bool preset = urn.Contains("ZZZ");
                ocmMerger.MergeDocument(null, null, !preset, preset);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Logging.InnerExceptionMessage(ex) + Environment.NewLine + Environment.NewLine + ex.StackTrace, "OneClickMerge", MessageBoxButton.OK, MessageBoxImage.Stop);                
            }
        }

        private void mnuNewTemplate(string urn)
        {
            ocmMerger.NewTemplate();
        }

        private void mnuEditTemplate(string urn)//Edit Template
        {
            ocmMerger.EditTemplate();
        }
        private void mnuRegister(string urn)
        {
                try
                {
                    RegisterViewModel viewmodel = new RegisterViewModel();
                    viewmodel.emailAddress = al.actfwk.CurrentUser.DisplayName;
                    viewmodel.currentRegistration = registration;   // required to be set                    
                    viewmodel.productId = al.Plugin.Id.ToString();
                    viewmodel.productName = "OneClickMerge";
                    viewmodel.installedVersion = al.Plugin.Version;
                   
                    RegisterForm rf = new RegisterForm(viewmodel);

                    bool? x = rf.ShowDialog();
                    // A null dialog result, for example when the window is closed without a
                    // choice, counts as false, so the token is kept.
                    if(x.GetValueOrDefault(false))
                    {
                        // The new token is decrypted for use in memory and saved under the product
                        // name, so the next logon loads it.
                        registration = Token.DecryptToken(rf.newRegistrationToken);
                        Token.SaveToken("OneClickMerge", rf.newRegistrationToken);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "OneClickMerge", MessageBoxButton.OK, MessageBoxImage.Error);
                }
        }
        private void mnuManagePresets(string urn)
        {
            try
            {
                 ocmMerger.MangeMenuPresets();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OneClickMerge", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void mnuMigrate(string urn)
        {
            int quotes = Quotes4ActConvert.GetPresetCount(al.templatepath);

            // The count sets the plural in the prompt: 1 gives "1 settings preset", 3 gives "3
            // settings presets".
            if (MessageBox.Show(string.Format("Would you like to migrate {0} settings preset{1} to OneClickMerge?",
             quotes, quotes == 1 ? "" : "s"), "Migrate... (MailMerge to OneClickMerge)", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            Quotes4ActConvert.MigrateToOneClickMerge(Quotes4ActConvert.GetQuotes4ActFolder(al.templatepath), ocmMerger.GetSettingsMenuItemsFolder());
            // The preset menus are removed and then added again, so the migrated presets appear
            // without logging off.
            ocmMerger.RemoveSettingsTemplateMenus();
            ocmMerger.AddPresetsToMenus();
        }   // migrate
      
   }   
}

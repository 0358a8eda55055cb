/*
 * Outlook add-in that reads the selected mail and contact items, works out which chat, call, video
 * and share actions the CommunicatorApi object allows for them, and offers those actions in the
 * item context menu. Startup reads the Outlook version, hooks explorer and contacts-folder events,
 * and starts a timer. The first tick creates and initializes the API object; each later tick, and
 * the first when creation succeeds, makes sure MessageHandler is attached to the Outlook main
 * window. CollectSelection refills two DataTables and the phone-number list and narrows the
 * capability flags, which the menu builders and click handlers then read. Contacts are found
 * through a lazily built dictionary keyed by Email1Address, which the folder events update or
 * clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Drawing;
using CommunicatorApi;
using System.Data;
using Microsoft.Win32;
using System.Security.Permissions;

namespace AlriLin
    
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        /// <summary>
        /// Static so the static getOutlookWindowHandle can return it. It stays IntPtr.Zero until
        /// searchMainWindowAndHook finds a window. Each timer tick checks it again with IsWindow,
        /// so a handle whose window was destroyed gets replaced by the current main window.
        /// </summary>
        private static IntPtr m_OutlookMainHwnd = IntPtr.Zero;

        /// <summary>
        /// Windows message number matched in MessageHandler.WndProc. With this message the sender
        /// passes a pointer to a COPYDATASTRUCT in LParam.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Managed mirror of the Win32 COPYDATASTRUCT read out of a WM_COPYDATA LParam. Sequential
        /// layout keeps the fields in declaration order, which must match the native struct for
        /// PtrToStructure to read it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// LPStr makes the marshaller read lpData as a null-terminated ANSI string, so a sender
            /// has to pass single-byte text ending in a zero byte; cbData is not consulted when the
            /// string is read.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Reports whether a handle still names an existing window; searchMainWindowAndHook uses it
        /// to tell whether the hooked Outlook window is still there.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        /// <summary>
        /// Ribbon object built in CreateRibbonExtensibilityObject. ThisAddIn_Startup sets it back
        /// to null for Outlook 12 and 14, and that also turns off oCurrentExplorer_SelectionChange,
        /// which checks it before doing any work.
        /// </summary>
        private BTBCOLItemCtxMenu m_itemCtxMenu;
        /// <summary>
        /// dtCurrentSelectedObjects gets one "object" row per selected item.
        /// dtCurrentSelectedMELMEFENContacts gets one "email" row per reachable address or phone
        /// number, and that column is its primary key. Both tables start with no columns; initAddIn
        /// adds them.
        /// </summary>
        private System.Data.DataTable dtCurrentSelectedObjects, dtCurrentSelectedMELMEFENContacts;
        /// <summary>
        /// CollectSelection resets the capability flags to one common value and then only turns
        /// them off, so each flag ends true only if the session and every selected target allow it.
        /// bStartUpCompleted is set on the first timer tick and gates the contact-folder handlers
        /// and the selection handler.
        /// </summary>
        private bool bChatEnabled, bCallFromComputerEnabled, bCallFromPhoneEnabled, bVideoCallEnabled, bShareEnabled, bcanContactTOIM, bVisible, bStartUpCompleted;
        /// <summary>
        /// Email1Address to contact. An empty dictionary means "not built yet", and
        /// searchContactFromEmailID then fills it from the whole contacts folder. Keys use the
        /// default ordinal comparer, so lookups are case-sensitive.
        /// </summary>
        private Dictionary<string, Outlook.ContactItem> m_OutlookContactsCache;
        /// <summary>
        /// Email1Address recorded by oContactsFolder_BeforeItemMove and read by
        /// oContactItems_ItemRemove, because the ItemRemove event passes no item.
        /// </summary>
        private string oContactItemDeleted = "";
        /// <summary>
        /// Starts at 3000 ms (see the constructor) and keeps firing because AutoReset keeps its
        /// default. searchMainWindowAndHook lengthens the interval to 10000 ms once a window is
        /// hooked. System.Timers.Timer raises Elapsed on a thread-pool thread, not on Outlook's UI
        /// thread.
        /// </summary>
        private System.Timers.Timer m_startupCompleted;
        private MessageHandler messageHandler;
        /// <summary>
        /// Copied from Log in InternalStartup; searchMainWindowAndHook writes the main window
        /// handle beneath this path.
        /// </summary>
        private string m_addinRegRoot;
        /// <summary>
        /// Phone entries of the first selected item, each shaped "Label: number". CollectSelection
        /// clears it or replaces the whole list, and addCallPopup turns it into popup buttons.
        /// </summary>
        private List<string> m_currentSelectedPhoneNumberList;
        /// <summary>
        /// These three are kept in fields so that the COM objects whose events initAddIn hooks stay
        /// referenced; event sinks attached to a wrapper held only in a local stop firing once that
        /// wrapper is garbage-collected.
        /// </summary>
        private Outlook.MAPIFolder oContactsFolder;
        private Outlook.Items oContactItems;
        private Outlook.Explorer oCurrentExplorer;

        public static System.Windows.Forms.PictureBox gcbCallFromComputer = null, gcbCallFromPhone = null, gcbVideoCall = null;

        /// <summary>
        /// Shared API instance. It is created and initialized on the first timer tick and released
        /// in ThisAddIn_Shutdown. It stays null before that tick, or if its constructor throws, so
        /// every handler checks it for null first.
        /// </summary>
        public static CommunicatorApi.BTBCAPI oMELMEFENApi = null;

        /// <summary>
        /// Set from the CurVer registry value in ThisAddIn_Startup. At most one becomes true, and
        /// all stay false for any other version string or when the registry value cannot be read.
        /// </summary>
        public static bool bOutlook2007 = false,  bOutlook2010 = false, bOutlook2013 = false , bOutlook2016 = false;

        /// <summary>
        /// Instance-level access to the static field; setting it replaces the object that every
        /// handler and getSelectedItems use.
        /// </summary>
        public CommunicatorApi.BTBCAPI melmefenApi
        {
            get
            {
                return oMELMEFENApi;
            }
            set
            {
                  oMELMEFENApi = value;
            }
        }

         /// <summary>
         /// A table assigned here must have the single "object" column that initAddIn adds, because
         /// CollectSelection adds one-value rows to it.
         /// </summary>
         public System.Data.DataTable dtCur
        {
            get
            {
                return dtCurrentSelectedObjects;
            }
            set
            {
                dtCurrentSelectedObjects = value;
            }
        }

         /// <summary>
         /// A table assigned here must keep "email" as its primary key: CollectSelection calls
         /// Rows.Find on it, and getSelectedItems reads rw["email"].
         /// </summary>
         public System.Data.DataTable dtCurMelmefen
         {
             get
             {
                 return dtCurrentSelectedMELMEFENContacts;
             }
             set
             {
                 dtCurrentSelectedMELMEFENContacts = value;
             }
         }

        /// <summary>
        /// The flag properties below expose the fields that Application_ItemContextMenuDisplay and
        /// addCallPopup read. A value set through them lasts only until the next CollectSelection
        /// resets the flags.
        /// </summary>
        public bool bChat
         {
            get
            {
                return bChatEnabled;
            }
            
            set
            {
                bChatEnabled = value;
            }
        }
        public bool bCallComp
        {
            get
            {
                return bCallFromComputerEnabled;
            }
            set
            {
                bCallFromComputerEnabled = value;
            }

        }
        public bool bCall
        {
            get
            {
                return bCallFromPhoneEnabled;
            }
           
            set
            {
                bCallFromPhoneEnabled = value;
            }

        }
        public bool bVideo
        {
            get
            {
                return bVideoCallEnabled;
              
            }
            
            set
            {
                bVideoCallEnabled = value;
            }
        }

        /// <summary>
        /// When true, addCallPopup puts an "IM" entry, which calls the whole selection, ahead of
        /// the phone numbers.
        /// </summary>
        public bool canContactTOIM
        {
            get
            {
                return bcanContactTOIM;
            }

            set
            {
                bcanContactTOIM = value;
            }
        }

        public bool bShare
        {
            get
            {
                return bShareEnabled;
            }

            set
            {
                bShareEnabled=value;
            }
        }

        /// <summary>
        /// When false, Application_ItemContextMenuDisplay adds no buttons; CollectSelection
        /// overwrites it each time it runs.
        /// </summary>
        public bool bVis
        {
            get
            {
                return bVisible;
            }

            set
            {
                bVisible = value;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero until searchMainWindowAndHook has found a window.
        /// </summary>
        public static IntPtr getOutlookWindowHandle( )
        {
            return m_OutlookMainHwnd;
        }

        /// <summary>
        /// Called by the VSTO runtime to get the ribbon object. It is kept in m_itemCtxMenu so that
        /// the selection handler can invalidate the ribbon.
        /// </summary>
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            m_itemCtxMenu = new BTBCOLItemCtxMenu(this);
           
            return m_itemCtxMenu;

        }


        /// <summary>
        /// Handler for the Startup event that InternalStartup attaches. It makes the menu visible
        /// by default, records the Outlook version, then calls initAddIn. A failed version read is
        /// logged and does not stop initAddIn.
        /// </summary>
        void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            bVisible = true;
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE,  " ThisAddIn_Startup  starting" );

            try {
                // Reads the default value of the CurVer key. Registry.GetValue returns null when
                // the key is missing, so no comparison below matches and only the info line is
                // logged. Example: "Outlook.Application.15" sets bOutlook2013 and leaves the
                // ribbon object in place.
                string outlookCurVer = (string)Microsoft.Win32.Registry.GetValue("HKEY_CLASSES_ROOT\\Outlook.Application\\CurVer", "", "");
                if (outlookCurVer == "Outlook.Application.12")
                {
                    AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_DEBUG, " Outlook Version 2007");
                    bOutlook2007 = true;
                    // With the ribbon object gone, oCurrentExplorer_SelectionChange does nothing
                    // on versions 12 and 14. On 12, the command-bar menu hooked in initAddIn calls
                    // CollectSelection itself.
                    m_itemCtxMenu = null;
                }
                else if (outlookCurVer == "Outlook.Application.14")
                {
                    bOutlook2010 = true;
                    AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_DEBUG, " Outlook Version 2010");
                    m_itemCtxMenu = null;
                    
                }
                else if (outlookCurVer == "Outlook.Application.15")
                {
                    AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_DEBUG, " Outlook Version 2013");
                    bOutlook2013 = true;
                }
                else if (outlookCurVer == "Outlook.Application.16")
                {
                    AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_DEBUG, " Outlook Version 2016");
                    bOutlook2016 = true;
                }
                AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_INFO, " Outlook.Application version " + outlookCurVer);
            }
            catch( System.Exception exp)
            {
                // Only bOutlook2007 is reset here; a flag set before the exception keeps its
                // value.
                bOutlook2007 = false;
                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception while tring to get outlook version "+exp.ToString());
            }

           
            initAddIn();
        }

        /// <summary>
        /// Wires the add-in in a set order: table columns, explorer events, contacts-folder events,
        /// the version-12 menu event, then the message handler and finally the timer. It must run
        /// once, because a second run would add duplicate columns and attach every handler twice.
        /// </summary>
        void initAddIn()
        {
            // A single untyped column, so any Outlook item object fits in a row.
            dtCurrentSelectedObjects.Columns.Add("object", typeof(object));
            // The primary key lets CollectSelection look up rows with Rows.Find. It also makes
            // adding a value that is already present raise a ConstraintException.
            dtCurrentSelectedMELMEFENContacts.PrimaryKey = new DataColumn[] { dtCurrentSelectedMELMEFENContacts.Columns.Add("email", typeof(string)) };

            oCurrentExplorer = Application.ActiveExplorer();
            oCurrentExplorer.SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(oCurrentExplorer_SelectionChange);
            oCurrentExplorer.FolderSwitch += new Outlook.ExplorerEvents_10_FolderSwitchEventHandler(CurrentExplorer_Event);

            // Events are taken from the default Contacts folder, the same folder that
            // searchContactFromEmailID caches.
            oContactsFolder = Application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
            oContactItems = oContactsFolder.Items;
            oContactItems.ItemAdd += new Outlook.ItemsEvents_ItemAddEventHandler(oContactItems_ItemAdd);
            oContactItems.ItemChange += new Outlook.ItemsEvents_ItemChangeEventHandler(oContactItems_ItemChange);
            oContactItems.ItemRemove += new Outlook.ItemsEvents_ItemRemoveEventHandler(oContactItems_ItemRemove);
            oContactsFolder.BeforeItemMove += new Outlook.MAPIFolderEvents_12_BeforeItemMoveEventHandler(oContactsFolder_BeforeItemMove);

            // Outlook 2007 has no ribbon context menu: its item context menu is built on command bars.
            if (bOutlook2007)
                Application.ItemContextMenuDisplay += new Outlook.ApplicationEvents_11_ItemContextMenuDisplayEventHandler(Application_ItemContextMenuDisplay);

            // setHandler runs before the timer starts, so the handler already knows this instance
            // when the first tick attaches it to the window.
            messageHandler.setHandler(this);
            m_startupCompleted.Elapsed += new ElapsedEventHandler(m_startupCompleted_Elapsed);
            // The timer is started last, after every event is hooked; its first tick completes
            // startup in m_startupCompleted_Elapsed.
            m_startupCompleted.Start();
        }

        /// <summary>
        /// Command-bar path for Outlook 12. CollectSelection runs first so that the flags and the
        /// phone list describe the items under the menu. If it hid the menu (bVisible false), no
        /// controls are added.
        /// </summary>
        void Application_ItemContextMenuDisplay(Office.CommandBar CommandBar, Outlook.Selection Selection)
        {
            CollectSelection(Selection);
            if (!bVisible)
                return;

            // Adds a button whose last argument, true, marks it temporary; the three missing
            // arguments take the COM defaults. The click goes to cbChat_Click, which passes the
            // selected targets to CommIM.
            Office.CommandBarButton cbChat = (Office.CommandBarButton)CommandBar.Controls.Add(Office.MsoControlType.msoControlButton, missing, missing, missing, true);
            cbChat.Caption = Properties.Resources.chatCMItem;
            cbChat.Enabled = bChat;
            cbChat.Click += new Office._CommandBarButtonEvents_ClickEventHandler(cbChat_Click);

            // One popup per call kind. Each popup is enabled by its own flag, and the tag prefix
            // ("CALL", "CALLFROMPHONE", "VIDEOCALL") picks the API method in CallMenuClickHandler.
            addCallPopup(CommandBar, Properties.Resources.callCMItem, "CALL", bCallComp);
            addCallPopup(CommandBar, Properties.Resources.callPhoneCMItem, "CALLFROMPHONE", bCall);
            addCallPopup(CommandBar, Properties.Resources.videoCallCMItem, "VIDEOCALL", bVideo);
        }

        /// <summary>
        /// Adds a popup whose buttons are tagged "TYPE#IM" for the contact and "TYPE#label: number"
        /// for each number, the forms CallMenuClickHandler reads.
        /// </summary>
        void addCallPopup(Office.CommandBar CommandBar, string caption, string typeOfCall, bool enabled)
        {
            // Added as temporary, like the chat button; the caption and enabled state come from
            // the caller.
            Office.CommandBarPopup popup = (Office.CommandBarPopup)CommandBar.Controls.Add(Office.MsoControlType.msoControlPopup, missing, missing, missing, true);
            popup.Caption = caption;
            popup.Enabled = enabled;

            // Copies the list so that inserting "IM" leaves the shared
            // m_currentSelectedPhoneNumberList as it was. Example: canContactTOIM true, list
            // ["Mobile: 5551234"], typeOfCall "CALL" gives a toContact button tagged "CALL#IM" and
            // a button captioned "Mobile: 5551234" tagged "CALL#Mobile: 5551234".
            List<string> entries = new List<string>(GetCurrentSelectedPhoneNumberList());
            if (canContactTOIM)
                entries.Insert(0, "IM");
            foreach (string entry in entries)
            {
                Office.CommandBarButton button = (Office.CommandBarButton)popup.Controls.Add(Office.MsoControlType.msoControlButton, missing, missing, missing, true);
                button.Caption = entry == "IM" ? Properties.Resources.toContact : entry;
                button.Tag = typeOfCall + "#" + entry;
                button.Click += new Office._CommandBarButtonEvents_ClickEventHandler(CallMenuClickHandler);
            }
        }

        /// <summary>
        /// Stops the timer before releasing the API object, so no later tick runs against an
        /// instance that has already been released.
        /// </summary>
        void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            m_startupCompleted.Stop();
            if (oMELMEFENApi != null)
                oMELMEFENApi.Release();
        }
       
        /// <summary>
        /// Narrows the flags by what the session allows. Each token missing from the decoded string
        /// turns its flags off, and a token that is present changes nothing, so this only means
        /// something right after CollectSelection resets the flags. A missing [voice_call] clears
        /// the computer call, the phone call and canContactTOIM. Nothing happens while the API
        /// object is null.
        /// </summary>
        void refreshSessionCapabilities()
        {
            if(oMELMEFENApi!=null)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, " refreshSessionCapabilities ");
                
                    string capabilityString=oMELMEFENApi.DecodeCommunicationCapabilitiesCode(oMELMEFENApi.getSessionCapabilities());
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "refreshSessionCapabilities DecodeCommunicationCapabilitiesCode " + capabilityString);
                    if (capabilityString.IndexOf("[chat]") == -1)
                        bChatEnabled = false;
                    if (capabilityString.IndexOf("[voice_call]") == -1)
                    {
                        bCallFromComputerEnabled = false;
                        bcanContactTOIM = false;
                    }
                    if (capabilityString.IndexOf("[voice_call]") == -1)
                        bCallFromPhoneEnabled = false;
                    if (capabilityString.IndexOf("[video_call]") == -1)
                        bVideoCallEnabled = false;
                    if (capabilityString.IndexOf("[share]") == -1)
                        bShareEnabled = false;
                
            }
        }

        /// <summary>
        /// Takes out of the cache the key recorded by BeforeItemMove. The recorded key is cleared
        /// only when it was found; with no key recorded, or a key not in the cache, nothing
        /// changes. Exceptions are logged and swallowed so that Outlook's event dispatch is not
        /// disturbed.
        /// </summary>
        void oContactItems_ItemRemove()
        {
            if (!bStartUpCompleted)
                return;
            try
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemRemove called");

                if (m_OutlookContactsCache.ContainsKey(oContactItemDeleted))
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemRemove :" + oContactItemDeleted);
                    m_OutlookContactsCache.Remove(oContactItemDeleted);
                    oContactItemDeleted = "";
                }
            }
            catch (Exception exp)
            {

                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in oContactItems_ItemRemove :" + exp.ToString());
            }


        }

        /// <summary>
        /// An empty cache is left empty here, because the next lookup builds it in full. Items
        /// other than contacts are ignored.
        /// </summary>
        void oContactItems_ItemChange(object Item)
        {
            if (!bStartUpCompleted)
                return;
            try
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemChange called");

                if (m_OutlookContactsCache.Count > 0)
                {
                    if (Item is Outlook.ContactItem)
                    {
                        Outlook.ContactItem tmpContact = Item as Outlook.ContactItem;
                        // A changed Email1Address is no key yet and its old key can't be told, so
                        // the cache is emptied and the next lookup builds it in full.
                        if (m_OutlookContactsCache.ContainsKey(tmpContact.Email1Address))
                        {
                            Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemChange :" + tmpContact.Email1Address);
                            // The entry now points at the changed item object, so later lookups
                            // return it.
                            m_OutlookContactsCache[tmpContact.Email1Address] = tmpContact;
                        }
                        else
                            m_OutlookContactsCache.Clear();
                    }
                }

            }
            catch (Exception exp)
            {

                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in oContactItems_ItemChange :" + exp.ToString());
            }

        }

        /// <summary>
        /// Before startup completes, or while the cache is empty, additions are skipped. An address
        /// already cached is overwritten, so of two contacts sharing an Email1Address the one added
        /// last wins, as in the full build. A null Email1Address makes the Dictionary throw, which
        /// is logged, and the contact is not cached.
        /// </summary>
        void oContactItems_ItemAdd(object Item)
        {
            if (!bStartUpCompleted)
                return;
            try
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemAdd called");


                // Like changes, additions wait for the first lookup, which builds the cache in full.
                if (Item is Outlook.ContactItem && m_OutlookContactsCache.Count > 0)
                {
                    Outlook.ContactItem tmpContact = Item as Outlook.ContactItem;
                    if (m_OutlookContactsCache.ContainsKey(tmpContact.Email1Address))
                    {

                        Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemAdd existing:" + tmpContact.Email1Address);
                        m_OutlookContactsCache[tmpContact.Email1Address] = tmpContact;

                    }
                    else
                    {
                        Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "FN oContactItems_ItemAdd :" + tmpContact.Email1Address);
                        m_OutlookContactsCache.Add(tmpContact.Email1Address, tmpContact);
                    }
                }

            }
            catch (Exception exp)
            {

                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in oContactItems_ItemAdd :" + exp.ToString());
            }

        }

        /// <summary>
        /// Records the moving contact's address so that the ItemRemove that follows can drop it
        /// from the cache. Cancel is left untouched, so the move always goes ahead.
        /// </summary>
        void oContactsFolder_BeforeItemMove(object Item, Microsoft.Office.Interop.Outlook.MAPIFolder MoveTo, ref bool Cancel)
        {
            if (!bStartUpCompleted)
                return;
            try
            {
                if (Item is Outlook.ContactItem)
                {
                    Outlook.ContactItem tmpContact = Item as Outlook.ContactItem;

                    oContactItemDeleted = tmpContact.Email1Address;
                }

            }
            catch (Exception exp)
            {

                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in oContactsFolder_BeforeItemMove :" + exp.ToString());
            }
        }

      

        /// <summary>
        /// Runs on a thread-pool thread. The first tick sets bStartUpCompleted before creating the
        /// API object, so the contact handlers become active and creation is not tried again even
        /// if it throws. On a throw this tick returns without hooking; later ticks skip straight to
        /// searchMainWindowAndHook.
        /// </summary>
        void m_startupCompleted_Elapsed(object source, ElapsedEventArgs e)         
        {
            if (!bStartUpCompleted)
            {
                bStartUpCompleted = true;
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "StartUp Completed :" + bStartUpCompleted);
                try
                {
                    // If Init throws, the new instance stays assigned to oMELMEFENApi even though
                    // its Init did not finish.
                    oMELMEFENApi = new CommunicatorApi.BTBCAPI();
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, " oMELMEFENApi created ");
                    if (oMELMEFENApi != null)
                    {
                        Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, " oMELMEFENApi.Init()");
                        oMELMEFENApi.Init();
                    }
                }
                catch (System.Exception exp)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, " Exception during MELMEFENApi Creation " + exp.Message);

                    return;
                }
            }

            // Reached on every tick after the first successful one, so a destroyed main window is
            // noticed within one interval.
            searchMainWindowAndHook();
        }
        
        /// <summary>
        /// System.Timers.Timer can raise overlapping Elapsed calls when a tick runs longer than the
        /// interval. lock(this) keeps two ticks from hooking the window, or writing the registry
        /// value, at the same time.
        /// </summary>
        void searchMainWindowAndHook()
        {
            lock(this)
            {

                Process curProc = Process.GetCurrentProcess();
                // While the hooked window still exists nothing is done, so after the first hook a
                // tick costs only this check.
                if (IsWindow(m_OutlookMainHwnd) && m_OutlookMainHwnd != IntPtr.Zero)
                {
                	return;
                }
                
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, " Window Not found " + m_OutlookMainHwnd.ToString() + " Trying new window ");

                //search for the outlook main window and hook it

                String windowName = curProc.MainWindowTitle;
                         
                // MainWindowHandle is zero while the process has no main window. The early return
                // below then leaves the interval at 3000 ms, and the next tick tries again.
                m_OutlookMainHwnd = curProc.MainWindowHandle;

                if (m_OutlookMainHwnd == System.IntPtr.Zero)
                {                   
                    return;
                }
                
                // Subclasses the window, so its messages pass through MessageHandler.WndProc.
                // MessageHandler releases the handle on WM_NCDESTROY, which lets a later tick hook
                // a replacement window.
                messageHandler.AssignHandle(m_OutlookMainHwnd);
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "searchMainWindowAndHook Found " + windowName + "  | Handle " + m_OutlookMainHwnd.ToString());

                String regKey = m_addinRegRoot+"\\olwnd";
                // Stores the handle as a DWORD named "wnd" under the olwnd subkey.
                // Registry.SetValue needs the path to begin with a root key name and creates the
                // subkey if it is missing.
                Registry.SetValue(regKey, "wnd", (int)m_OutlookMainHwnd);

                // Slower polling once hooked; from now on a tick only checks that the window still
                // exists.
                m_startupCompleted.Interval = 10000;
 
            }
        }


        private void CurrentExplorer_SelectionEvent()
        {
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "CurrentExplorer_SelectionEvent");
        }

        /// <summary>
        /// FolderSwitch handler with no effect beyond the trace log. It names the folder just
        /// opened, and any COM error replaces the text with the exception message.
        /// </summary>
        private void CurrentExplorer_Event()
        {
            Outlook.MAPIFolder curFolder =   Application.ActiveExplorer().CurrentFolder;

            string eventText = Properties.Resources.expMsgCurrentExpEvent + " " + curFolder.Name + ".\n";

            string itemSelectionMsg = Properties.Resources.itemMsgCurrentExpEvent;


            try
            {
                if (Application.ActiveExplorer().Selection.Count > 0)
                {
                    object oItem = Application.ActiveExplorer().Panes;
                }
                eventText += itemSelectionMsg;
            }
            catch (System.Exception exp)
            {

                eventText = exp.Message;
            }
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "CurrentExplorer_Event " + eventText); 
        }
        
        /// <summary>
        /// Hides the menu in Deleted Items, Drafts, Journal, Outbox, Sent Items and Junk by
        /// comparing EntryIDs with those default folders; any other folder gives true. Any COM
        /// error gives false, which also hides the menu.
        /// </summary>
        private bool canDisplayContextMenu(Outlook.MAPIFolder CurrentFolder)
        {
            try
            {

                if ((CurrentFolder.EntryID == AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDeletedItems).EntryID) ||
                (CurrentFolder.EntryID == AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDrafts).EntryID) ||
                    (CurrentFolder.EntryID == AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderJournal).EntryID) ||
                    (CurrentFolder.EntryID == AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox).EntryID) ||
                    (CurrentFolder.EntryID == AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail).EntryID) ||
                    (CurrentFolder.EntryID == AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderJunk).EntryID))
                    return false;
                return true;

            }
            catch (System.Exception exp)
            {

                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "in canDisplayContextMenu " + exp.ToString());
                return false;

            }
        }

        /// <summary>
        /// Returns the live list, not a copy. The next CollectSelection may clear it, or leave a
        /// held reference behind when it assigns a new list.
        /// </summary>
        public List<string> GetCurrentSelectedPhoneNumberList()
        {
            return m_currentSelectedPhoneNumberList;

        }

        /// <summary>
        /// Runs from FinishInitialization before OnStartup. The log is initialized first because
        /// m_addinRegRoot is copied from Log. Startup and Shutdown are attached here, before
        /// OnStartup raises Startup.
        /// </summary>
        private void InternalStartup()
        {
            Log.InitLogFile();
            m_addinRegRoot = Log.m_addinRegRoot;

            AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_INFO, "Internal startup.");

            // The AppDomain's base directory; it is appended to the process PATH below.
            string pluginPath = AppDomain.CurrentDomain.BaseDirectory;
            AlriLin.Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_INFO, "Found plugin path " + pluginPath);

            string tmpNewEnvVar = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Add in using path proc: " + tmpNewEnvVar);


            if (!String.IsNullOrEmpty(pluginPath))
            {
                // Plain substring test, so a PATH that holds the directory anywhere, even inside a
                // longer entry, is left alone. Otherwise the directory is appended for this
                // process only, and DLL searches that consult PATH also look there. Example: PATH
                // "A" and base "B" become "A;B".
                if (!tmpNewEnvVar.Contains(pluginPath))
                {
                    tmpNewEnvVar = tmpNewEnvVar + ";" + pluginPath;
                    Environment.SetEnvironmentVariable("PATH", tmpNewEnvVar, EnvironmentVariableTarget.Process);
                }
               
                tmpNewEnvVar = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
                Log.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, "Add in using path proc: " + tmpNewEnvVar);

            }

            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
            Log.logMsg(AlriLin.BTBCOLLogLevel.BTBCOL_TRACE,  " Done with all initialization " );
          

        }



        /// <summary>
        /// Returns the sender's SMTP address. Exchange senders (type "ex", case-insensitive) are
        /// resolved through a recipient to ExchangeUser.PrimarySmtpAddress; other senders give
        /// SenderEmailAddress with single quotes removed, e.g. "'x@y'" becomes "x@y". Any failure,
        /// including GetExchangeUser returning null, yields "". The result is used as an exact,
        /// case-sensitive cache key.
        /// </summary>
        private string GetEmailAddressFromMailItem(Outlook.MailItem mi)
        {
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN GetEmailAddressFromMailItem :" + mi.SenderName);
            string tmpEmailId="";
            try
            {
                //If exchange email address then find email id from Email object, works only for exchange emails
                if (mi.SenderEmailType.ToLower() == "ex")
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN GetEmailAddressFromMailItem  trying to get email address from exchange server for : " + mi.SenderEmailAddress);

                    Outlook.Recipient recipient = Globals.ThisAddIn.Application.GetNamespace("MAPI").CreateRecipient(mi.SenderEmailAddress);
                    Outlook.ExchangeUser Ex_User = recipient.AddressEntry.GetExchangeUser();

                    tmpEmailId = Ex_User.PrimarySmtpAddress;
                }
                else
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN GetEmailAddressFromMailItem smtp address : " + mi.SenderEmailAddress);
                    tmpEmailId = mi.SenderEmailAddress.Replace("'", "");

                }

                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN GetEmailAddressFromMailItem  returning:" + tmpEmailId);

            }
            catch (Exception exp)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception GetEmailAddressFromMailItem  returning: " + exp.ToString());
            }
            
            return tmpEmailId;
        }

        /// <summary>
        /// Collects up to eleven numbers in a fixed order, Primary first and Car last, each as
        /// "Label: number", and only when the value is longer than five characters. Example: Mobile
        /// "5551234" gives "Mobile: 5551234", while "12345" is skipped. Duplicates are kept. On an
        /// exception the entries gathered so far are returned, so a null contact gives an empty
        /// list.
        /// </summary>
        private List<String> getTelephoneNumbersFromContact(Outlook.ContactItem contactItem)
        {
            

            List<string> tmpStringList =  new List<string>(); 
            try
            {                

                if (contactItem.PrimaryTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding PrimaryTelephoneNumber : " + contactItem.PrimaryTelephoneNumber);
                    if (contactItem.PrimaryTelephoneNumber.Length > 5)
                        tmpStringList.Add("Primary: " + contactItem.PrimaryTelephoneNumber);
                }

                if (contactItem.BusinessTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding BusinessTelephoneNumber : " + contactItem.BusinessTelephoneNumber);
                    if (contactItem.BusinessTelephoneNumber.Length > 5)
                        tmpStringList.Add("Business: " + contactItem.BusinessTelephoneNumber);
                }

                if (contactItem.Business2TelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding Business2TelephoneNumber : " + contactItem.Business2TelephoneNumber);
                    if (contactItem.Business2TelephoneNumber.Length > 5)
                        tmpStringList.Add("Business 2: " + contactItem.Business2TelephoneNumber);
                }

                if (contactItem.CompanyMainTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding CompanyMainTelephoneNumber: " + contactItem.CompanyMainTelephoneNumber);
                    if (contactItem.CompanyMainTelephoneNumber.Length > 5)
                        tmpStringList.Add("Company: " + contactItem.CompanyMainTelephoneNumber);
                }

                if (contactItem.OtherTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding  OtherTelephoneNumber: " + contactItem.OtherTelephoneNumber);
                    if (contactItem.OtherTelephoneNumber.Length > 5)
                        tmpStringList.Add("Other: " + contactItem.OtherTelephoneNumber);
                }

                if (contactItem.MobileTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding MobileTelephoneNumber : " + contactItem.MobileTelephoneNumber);
                    if (contactItem.MobileTelephoneNumber.Length > 5)
                        tmpStringList.Add("Mobile: " + contactItem.MobileTelephoneNumber);
                }

                if (contactItem.HomeTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding HomeTelephoneNumber: " + contactItem.HomeTelephoneNumber);
                    if (contactItem.HomeTelephoneNumber.Length > 5)
                        tmpStringList.Add("Home: " + contactItem.HomeTelephoneNumber);
                }

                if (contactItem.Home2TelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding Home2TelephoneNumber : " + contactItem.Home2TelephoneNumber);
                    if (contactItem.Home2TelephoneNumber.Length > 5)
                        tmpStringList.Add("Home 2: " + contactItem.Home2TelephoneNumber);
                }

                if (contactItem.AssistantTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding AssistantTelephoneNumber : " + contactItem.AssistantTelephoneNumber);
                    if (contactItem.AssistantTelephoneNumber.Length > 5)
                        tmpStringList.Add("Assistant: " + contactItem.AssistantTelephoneNumber);
                }


                if (contactItem.CallbackTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding CallbackTelephoneNumber: " + contactItem.CallbackTelephoneNumber);
                    if (contactItem.CallbackTelephoneNumber.Length > 5)
                        tmpStringList.Add("Callback: " + contactItem.CallbackTelephoneNumber);
                }

                if (contactItem.CarTelephoneNumber != null)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Adding CarTelephoneNumber : " + contactItem.CarTelephoneNumber);
                    if (contactItem.CarTelephoneNumber.Length > 5)
                        tmpStringList.Add("Car: " + contactItem.CarTelephoneNumber);
                }

                // Distinct is used only for this log line; the returned list can hold one number
                // under several labels, and callers mostly use entry 0.
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "getTelephoneNumbersFromContact Phone number list count:  " + tmpStringList.Distinct().Count());


            }
            catch (System.Exception exp)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in getTelephoneNumbersFromContact "+exp.ToString());

            }
            return tmpStringList;
        }


        /// <summary>
        /// Picks the address that CollectSelection checks against the API. A non-empty IMAddress
        /// comes first. For an "EX" address the Exchange primary SMTP address is used, and
        /// otherwise Email1Address or "". A null Email1AddressType gives "" even when Email1Address
        /// is set. There is no try block, so errors reach the catch in CollectSelection, which
        /// returns -1.
        /// </summary>
        private string GetEmailFromContactItem(Outlook.ContactItem contactItem)
        {
            string emailAdrs = "";

            // A non-empty IM address takes priority over any email.
            if (!String.IsNullOrEmpty(contactItem.IMAddress))
            {
                return contactItem.IMAddress;
            }
            else if (contactItem.Email1AddressType == null)
            {
                return "";
            }
            else if (contactItem.Email1AddressType.ToUpper() == "EX")
            {

                // Named MAPI property read through PropertyAccessor; its binary value is turned by
                // BinaryToString into the hex entry-ID string that GetRecipientFromID accepts.
                string EMAIL1_ORIGINAL_ENTRY_ID = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80850102";
                Microsoft.Office.Interop.Outlook.PropertyAccessor pa = contactItem.PropertyAccessor;
                object entryIdValue = pa.GetProperty(EMAIL1_ORIGINAL_ENTRY_ID);
                string entryId = pa.BinaryToString(entryIdValue);
                Microsoft.Office.Interop.Outlook.Recipient myrecip = contactItem.Application.Session.GetRecipientFromID(entryId);

                // If the recipient does not resolve, or is not an Exchange user, control falls
                // through to Email1Address below.
                if (myrecip != null && myrecip.Resolve())
                {

                    Microsoft.Office.Interop.Outlook.ExchangeUser exchangeUser = myrecip.AddressEntry.GetExchangeUser();

                    if (exchangeUser != null)
                    {
                        return exchangeUser.PrimarySmtpAddress;
                    }
                }

            }

            if (contactItem.Email1Address != null)
            {
                emailAdrs = contactItem.Email1Address;
            }
            else
            {
                emailAdrs = "";
            }


            return emailAdrs;
        }


        /// <summary>
        /// Hook for Selection Change event on explorer
        /// </summary>
        private void oCurrentExplorer_SelectionChange()
        {
            // Skipped until the first timer tick, and on Outlook 12 and 14, where Startup nulled
            // the ribbon object.
            if (m_itemCtxMenu != null && bStartUpCompleted  )
            {
                //Invalidate Explorer Ribbon to trigger update on ribbon
                m_itemCtxMenu.invalidateThisRibbon();

                try
                {
                    
                    // The ribbon is invalidated before the flags are recomputed here. Exceptions
                    // are logged, leaving the flags as CollectSelection last set them.
                    CollectSelection(Application.ActiveExplorer().Selection);
                }
                catch (System.Exception exp)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Error:oCurrentExplorer_SelectionChange at: "+exp.Message);
                }

            }

        }

        /// <summary>
        /// Handles explorer's selection change event. Finds seected object, cache it in DataTable and check constraints for contact menu activity with selected objects
        /// </summary>
        /// <param name="oSelection"></param>
        /// <returns>number of cached items greater than</returns>
        public int CollectSelection(Outlook.Selection oSelection)
        {
            // Returns -1 when the menu is hidden or an error occurs, 0 when nothing can be
            // contacted, and otherwise the number of target rows. Example: a contact with a
            // reachable IM address plus a contact with only a mobile "5551234" gives two rows, the
            // second " 5551234", returns 2, and turns chat, share and canContactTOIM off because
            // of the number.
            Outlook.MAPIFolder curFolder = AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().CurrentFolder;

            Outlook.MAPIFolder outlookContactsFolder = AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
            Outlook.MAPIFolder outlookInboxFolder= AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);


            if (oSelection.Count >= 1)
            {
                //1. Check the type of object
                //2. Check the email against communicator for capability.
                //3. From type of call and availability of object decide whether to display or dont.


                //1.
                foreach (Object obj in oSelection)
                {
                    // Both branches break, so only the first selected item's type decides
                    // visibility; a mail item followed by any other kind of item still shows the
                    // menu.
                    if (!(obj is Outlook.MailItem || obj is Outlook.ContactItem))
                    {
                        bVisible = false;
                        break;
                    }
                    else
                    {
                        bVisible = true;
                        break;
                    }
                }

                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN:  CollectSelection bVisible menu visible " + bVisible);

                // The folder test runs only when the item-type test passed.
                if (bVisible)
                    bVisible = canDisplayContextMenu(curFolder);

                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN:  CollectSelection canDisplayContextMenu after bVisible menu visible " + bVisible);
                if (bVisible)
                {
                    if (curFolder.DefaultMessageClass.ToString() == outlookContactsFolder.DefaultMessageClass.ToString() ||
                        curFolder.DefaultMessageClass.ToString() == outlookInboxFolder.DefaultMessageClass.ToString())
                    {
                            bVisible = true;
                    }
                }

                // On -1 only bVisible changes; the tables, the phone list and the other flags keep
                // what the previous call left.
                if (!bVisible)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN:  CollectSelection canDisplayContextMenu after bVisible menu visible returning -1 from this function " + bVisible);
                    return -1;
                }
                



                //2.  

                try
                {

                    // Without the API object nothing can be offered, so everything is cleared and
                    // 0 is returned.
                    if (oMELMEFENApi == null)
                    {
                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " CollectSelection MELMEFENApi object is NULL");
                        return clearSelection();
                    }
                    int selCount = oSelection.Count;
                    if (selCount == 0)
                    {
                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN:  CollectSelection (oSelection.Count == 0) returning ");
                        bVisible = false;
                        return clearSelection();
                    }

                    bool btStatus = false;

                    // Both the running status and the messenger connection have to be true before
                    // any option is enabled.
                    if (oMELMEFENApi != null)
                        btStatus = oMELMEFENApi.communicatorRunningStatus() && oMELMEFENApi.isConnectedWithMessenger();



                    // Common starting point for all six flags. From here on
                    // refreshSessionCapabilities and the loop below can only switch flags off.
                    bShareEnabled = bVideoCallEnabled = bCallFromPhoneEnabled = bCallFromComputerEnabled = bChatEnabled = bcanContactTOIM = btStatus;

                    refreshSessionCapabilities();

                    if (!btStatus)
                    {
                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " Communicator not running ");
                        return clearSelection();
                    }
                    
                    // The tables are cleared only now, after the early exits, which return through
                    // clearSelection.
                    dtCurrentSelectedObjects.Rows.Clear();
                    dtCurrentSelectedMELMEFENContacts.Rows.Clear();

                    // Cleared here, but the first mail or contact below may replace the list with
                    // a new one.
                    m_currentSelectedPhoneNumberList.Clear();

                    //Find email id of the firstitem
                    //Find in contact
                    //Get list of numbers and put in list
                    bool isFirst = true;

                    foreach (Object obj in oSelection)
                    {
                        string emailAdrs ="";

                        //4.cache selection in DataTable for easy access
                        dtCurrentSelectedObjects.Rows.Add( new Object[] { obj}); 

                        //3.Parse through selection cache email ids return true

                        Outlook.ContactItem tmpContact = null;
                        // A mail item contributes its sender's address. Its phone numbers come
                        // only from a cached contact whose Email1Address matches that address
                        // exactly.
                        if (obj is Outlook.MailItem)
                        {
                            Outlook.MailItem emailObj = obj as Outlook.MailItem;
                            //Email objects dont have emailId for normal(Non Exchange Server Emails)
                            emailAdrs = GetEmailAddressFromMailItem(emailObj);

                            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "  Email ID returned :" + emailAdrs);

                            tmpContact = searchContactFromEmailID(emailAdrs);

                            // isFirst is spent on the first item even when no contact is found;
                            // the phone list then stays empty, because later items never fill it.
                            if (isFirst)
                            {

                                isFirst = false;

                                //Get numbers
                                if (tmpContact != null)
                                {
                                    m_currentSelectedPhoneNumberList = getTelephoneNumbersFromContact(tmpContact);
                                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " m_currentSelectedPhoneNumberList Count " + m_currentSelectedPhoneNumberList.Count);
                                }
                                else
                                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " contact NOT FOUND  tmpContact != null " + emailAdrs);
                            }
                        }
                        else if (obj is Outlook.ContactItem)
                        {
                            // Contacts are used directly, so no cache lookup is needed.
                            tmpContact = obj as Outlook.ContactItem;
                            emailAdrs = GetEmailFromContactItem(tmpContact);

                            //Find numbers for first time
                            if (isFirst)
                            {
                                isFirst = false;
                                m_currentSelectedPhoneNumberList = getTelephoneNumbersFromContact(tmpContact);
                            }
                            //Or get only phone number if we dont have IMAddress
                            if (emailAdrs.Trim().Length == 0)
                            {
                                List<String> tmpNumList = getTelephoneNumbersFromContact(tmpContact);

                                if (tmpNumList.Count > 0)
                                    emailAdrs = tmpNumList[0].Substring(tmpNumList[0].IndexOf(':') + 1);
                            }

                        }

                        //if valid add to selected MELMEFEN contacts
                        if (emailAdrs.Trim().Length > 0)
                        {
                            //Find if valid numbers and add into datatable
                            if (emailAdrs.IndexOf('@') < 0)
                            {

                                dtCurrentSelectedMELMEFENContacts.Rows.Add(new Object[] { emailAdrs });

                                bChatEnabled = bShareEnabled = bcanContactTOIM = false;

                                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " CollectSelection  END  1 email " + emailAdrs + "  dtCurrentSelectedMELMEFENContacts rows count " + dtCurrentSelectedMELMEFENContacts.Rows.Count + " " + oSelection.Count);
                            }
                            else
                            {
                                //5.Check for above sendValidMAilItem types in DataTable for valid IM address
                               
                                int iCode =oMELMEFENApi.GetCommunicationCapabilities(emailAdrs);
                               
                                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " GetCommunicationCapabilities  email " + emailAdrs + "  iCode " + iCode);
                                if (iCode > 0)
                                {
                                    if (dtCurrentSelectedMELMEFENContacts.Rows.Find(emailAdrs) == null)
                                    {
                                        dtCurrentSelectedMELMEFENContacts.Rows.Add(new Object[] { emailAdrs });
                                        string tmpCapabilityStr = oMELMEFENApi.DecodeCommunicationCapabilitiesCode(iCode);
                                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " DecodeCommunicationCapabilitiesCode " + tmpCapabilityStr);
                                        if (tmpCapabilityStr.IndexOf("[chat]") == -1)
                                            bChatEnabled = false;
                                        if (tmpCapabilityStr.IndexOf("[voice_call]") == -1)
                                        {
                                            bCallFromComputerEnabled = false;
                                            bcanContactTOIM = false;
                                        }
                                        if (tmpCapabilityStr.IndexOf("[voice_call]") == -1)
                                            bCallFromPhoneEnabled = false;
                                        if (tmpCapabilityStr.IndexOf("[video_call]") == -1)
                                            bVideoCallEnabled = false;
                                        if (tmpCapabilityStr.IndexOf("[share]") == -1)
                                            bShareEnabled = false;
                                    }
                                   
                                }
                                else
                                {
                                    //Capability was not found for IM ADdress so check for numbers now.
                                    //Cannot contact thru TOIM as contact has no IM address, i.e. had phonenumber/Email1address only.
                                    bcanContactTOIM = false;
                                    // An address the API does not recognise is replaced by the
                                    // contact's first number. With no numbers the three call flags
                                    // go off and an empty-string row is added. A mail sender with
                                    // no cached contact adds no row at all.
                                    if (tmpContact != null)
                                    {
                                        //Find number if valid add it to list.
                                        emailAdrs = "";
                                        List<string> tmpContactNumberList = getTelephoneNumbersFromContact(tmpContact);
                                        if (tmpContactNumberList.Count > 0)
                                            emailAdrs = tmpContactNumberList[0].Substring(tmpContactNumberList[0].IndexOf(':') + 1);
                                        else
                                        {

                                            bVideoCallEnabled = bCallFromPhoneEnabled = bCallFromComputerEnabled = false;
                                        }
                                        dtCurrentSelectedMELMEFENContacts.Rows.Add(new Object[] { emailAdrs });
                                        bChatEnabled = bShareEnabled = false;

                                    }
                                }
                            }

                        }

                        
                    }


                    //5.Check the datatable if altleast one item is not valid  for IM address
                    if (dtCurrentSelectedMELMEFENContacts.Rows.Count == 0)
                    {
                        // No targets at all: every option goes off and the phone list is emptied,
                        // so the popups get no entries either.
                        bChatEnabled = false;
                        bCallFromComputerEnabled = false;
                        bCallFromPhoneEnabled = false;
                        bVideoCallEnabled = false;
                        bShareEnabled = false;
                        bcanContactTOIM = false;
                        m_currentSelectedPhoneNumberList.Clear();
                    }

                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN:  CollectSelection  (dtCurrentSelectedMELMEFENContacts.Rows.Count != 0)  returning "+dtCurrentSelectedMELMEFENContacts.Rows.Count);
                    return dtCurrentSelectedMELMEFENContacts.Rows.Count;
                }
                catch (System.Exception expm)
                {
                    // The catch clears the tables and the phone list but leaves the flags as they
                    // were when the exception hit.
                    dtCurrentSelectedMELMEFENContacts.Rows.Clear();
                    dtCurrentSelectedObjects.Rows.Clear();
                    m_currentSelectedPhoneNumberList.Clear();

                    Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Error:CollectSelection exception returning. " + expm.Message);
                    return -1;
                }
            }

            // Reached only for an empty selection.
            return clearSelection();
        }

        /// <summary>
        /// Clears the cached selection and disables all communication options
        /// </summary>
        /// <returns>always 0</returns>
        private int clearSelection()
        {
            // Every early exit in CollectSelection returns this method's result, which is always
            // 0.
            dtCurrentSelectedObjects.Rows.Clear();
            dtCurrentSelectedMELMEFENContacts.Rows.Clear();
            m_currentSelectedPhoneNumberList.Clear();

            bChatEnabled = false;
            bCallFromComputerEnabled = false;
            bCallFromPhoneEnabled = false;
            bVideoCallEnabled = false;
            bShareEnabled = false;
            bcanContactTOIM = false;

            return 0;
        }


        /// <summary>
        /// Direct Voice Call from message Handler
        /// </summary>
        /// <param name="emailId"></param>
        private void callContactNumberFromMailId(String emailId)
        {
            // Called from MessageHandler.WndProc with the WM_COPYDATA text. It dials the first
            // phone entry of the cached contact whose Email1Address matches exactly. An unknown
            // address passes null to getTelephoneNumbersFromContact, which logs the error and
            // returns an empty list, so no call is made.
            if(oMELMEFENApi !=null)
            {
                Outlook.ContactItem tmpContact = searchContactFromEmailID(emailId);
                List<string> numList = getTelephoneNumbersFromContact(tmpContact);
                if(numList.Count>0)
                {
                    // Text after the first colon: "Business: 5550000" gives " 5550000", keeping
                    // the space that follows the label.
                    String toDial =  numList[0].Substring(numList[0].IndexOf(':') + 1);
                    oMELMEFENApi.CommVoIPCall(toDial);
                }

            }
        }


        /// <summary>
        /// Lookup Contact object based on email id
        /// </summary>
        /// <param name="emailId"></param>
        /// <returns></returns>
        private Outlook.ContactItem searchContactFromEmailID(String emailId)
        {
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN searchContactFromEmailID " + emailId);
            try
            {
                Outlook.MAPIFolder outlookContactsFolder = AlriLin.Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);

                // The full build runs only while the cache is empty. With an empty contacts folder
                // it therefore runs again on every lookup. OfType skips items that are not
                // contacts, and contacts without Email1Address are left out.
                if (m_OutlookContactsCache.Count == 0)
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN searchContactFromEmailID preparing contact cache - start");
                    //build cache
                    foreach (Outlook.ContactItem tmpContact in outlookContactsFolder.Items.OfType<Outlook.ContactItem>())
                    {
                        if (tmpContact.Email1Address != null)
                        {
                            if (m_OutlookContactsCache.ContainsKey(tmpContact.Email1Address))
                            {
                                // Of two contacts with the same Email1Address, the one iterated
                                // last stays in the cache.
                                m_OutlookContactsCache[tmpContact.Email1Address] = tmpContact;
                            }
                            else
                            {
                                m_OutlookContactsCache.Add(tmpContact.Email1Address, tmpContact);
                            }
                        }
                    }
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN searchContactFromEmailID preparing contact cache - end");
                }

                // Exact, case-sensitive match; an address cased differently from the contact's
                // Email1Address is not found.
                if (m_OutlookContactsCache.ContainsKey(emailId))
                {
                    Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN searchContactFromEmailID contact found");

                    return m_OutlookContactsCache[emailId];
                }

            }
            catch (System.Exception exp)
            {
                // A failed build or lookup empties the cache, so the next call rebuilds it from
                // scratch.
                m_OutlookContactsCache.Clear();

                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in searchContactFromEmailID :" + exp.ToString());


            }
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "FN searchContactFromEmailID Not found with email id " + emailId);
            return null;

        }

        /// <summary>
        /// Parses the data table of communicationaware contacts. Converts them into format needed by communicator API
        /// </summary>
        /// <param name="dtTmp"></param>
        /// <param name="isPhone"></param>
        /// <returns></returns>
        public string getSelectedItems(DataTable dtTmp, out bool isPhone)
        {
            // Turns the target rows into the string the API methods take. Example: rows "a@b" and
            // "5551234" give "<GetID of a@b>,5551234" with isPhone false. An empty table gives ""
            // with isPhone true.
            string returnVal = "";

            isPhone = true;
            if (dtTmp.Rows.Count == 1)
            {

                returnVal = (string)dtTmp.Rows[0]["email"];

                // '@' must sit after the first character; a value that starts with '@' is passed
                // on unchanged, with isPhone true.
                if (returnVal.IndexOf('@') > 0)
                {
                    returnVal = melmefenApi.GetID(returnVal).ToString();
                    isPhone = false;
                }


            }
            else
            {

                // isPhone turns false as soon as any row holds an address, and the result then
                // mixes IDs and raw numbers, joined by commas with no spaces added.
                foreach (DataRow rw in dtTmp.Rows)
                {
                    string currentIMAddres = (string)rw["email"];
                    if (currentIMAddres.IndexOf('@') > 0)
                    {
                        isPhone = false;

                        if (returnVal.Length > 0)
                            returnVal = returnVal + "," + melmefenApi.GetID(currentIMAddres).ToString();
                        else
                            returnVal = melmefenApi.GetID(currentIMAddres).ToString();
                    }
                    else
                    {
                        //If dont have IMAddress then directlly add the number
                        returnVal = returnVal.Length > 0 ? returnVal + "," + currentIMAddres : currentIMAddres;

                    }

                }
            }
            return returnVal;
        }



        private void CallMenuClickHandler(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {

            // Handles the buttons built by addCallPopup. The part of the tag before '#' picks
            // VoIP, Xsi or video; the part after it picks the target.
            if (oMELMEFENApi == null)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " CallMenuClickHandler MELMEFENApi object is NULL ");
            }
            else
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Call menu Click hander:");

                string tagText = Ctrl.Tag; // is of the form: "CALL#IM" or "CALL#<phone number>:<phone number>"
                // A tag with no '#' makes IndexOf return -1, and Substring then throws.
                string typeOfCall = tagText.Substring(0, tagText.IndexOf('#')); // either CALL, CALLFROMPHONE or VIDEOCALL

               

                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "CallMenuClickHandler typeOfCall" + typeOfCall + "  tagText " + tagText);


                if (tagText != string.Empty)
                {

                    // The "IM" entry calls the whole selection, using the number methods or the
                    // _ID methods according to isPhone. A call type other than the three named
                    // does nothing.
                    if (tagText.Contains("#IM"))
                    {
                        bool bisPhone = false;
                        string listOfIMs = getSelectedItems(dtCurrentSelectedMELMEFENContacts, out bisPhone);

                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "CallMenuClickHandler address " + listOfIMs);

                        if (bisPhone)
                        {

                            if (typeOfCall == "CALL")
                                 oMELMEFENApi.CommVoIPCall(listOfIMs);
                            else if (typeOfCall == "CALLFROMPHONE")
                                 oMELMEFENApi.CommXsiCall(listOfIMs);
                            else if (typeOfCall == "VIDEOCALL")
                                 oMELMEFENApi.CommVideoCall(listOfIMs);
                        }
                        else
                        {
                            if (typeOfCall == "CALL")
                                oMELMEFENApi.CommVoIPCall_ID(listOfIMs);
                            else if (typeOfCall == "CALLFROMPHONE")
                                oMELMEFENApi.CommXsiCall_ID(listOfIMs);
                            else if (typeOfCall == "VIDEOCALL")
                                oMELMEFENApi.CommVideoCall_ID(listOfIMs);
                        }
                    }
                    else
                    {
                        //filter only the numbers
                        String listOfIMs = tagText.Substring(tagText.IndexOf(':') + 1);

                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "Phone num  = " + listOfIMs + " Type : " + typeOfCall + "   TAG TEXT   " + tagText);

                        if (typeOfCall == "CALL")
                            oMELMEFENApi.CommVoIPCall(listOfIMs);
                        else if (typeOfCall == "CALLFROMPHONE")
                            oMELMEFENApi.CommXsiCall(listOfIMs);
                        else if (typeOfCall == "VIDEOCALL")
                            oMELMEFENApi.CommVideoCall(listOfIMs);

                    }

                }

            }
        }



        private void cbCallFromPhone_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {

            // Always uses the Xsi methods. The selection path runs only when the whole tag equals
            // "IM"; any other tag is dialled as the text after its first colon.
            if (oMELMEFENApi == null)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " cbCallFromPhone_Click MELMEFENApi object is NULL ");
            }
            else
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbCallFromPhone_Click:");

                string tagText = Ctrl.Tag; // is of the form: "CALLFROMPHONE#IM" or "CALLFROMPHONE#<phone number>:<phone number>"

                if (tagText != string.Empty)
                {
                    if (tagText == "IM")
                    {
                        bool bisPhone = false;
                        string listOfIMs = getSelectedItems(dtCurrentSelectedMELMEFENContacts, out bisPhone);

                        if (bisPhone)
                            oMELMEFENApi.CommXsiCall(listOfIMs);
                        else
                            oMELMEFENApi.CommXsiCall_ID( listOfIMs);

                    }
                    else
                    {
                        //filter only the numbers
                        tagText = tagText.Substring(tagText.IndexOf(':') + 1);

                        oMELMEFENApi.CommXsiCall(tagText);

                    }

                }
            }

        }
        private void cbVideoCall_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {

            // Same scheme as cbCallFromPhone_Click, but with the video methods.
            if (oMELMEFENApi == null)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbVideoCall_Click MELMEFENApi object is NULL ");
            }
            else
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbVideoCall_Click:");

                string tagText = Ctrl.Tag; // is of the form: "VIDEOCALL#IM" or "VIDEOCALL#<phone number>:<phone number>"
                if (tagText != string.Empty)
                {
                    if (tagText == "IM")
                    {
                        bool bisPhone = false;
                        string listOfIMs = getSelectedItems(dtCurrentSelectedMELMEFENContacts, out bisPhone);


                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbVideoCall_Click address " + listOfIMs);
                        if (bisPhone)
                            oMELMEFENApi.CommVideoCall(listOfIMs);
                        else
                            oMELMEFENApi.CommVideoCall_ID(listOfIMs);

                    }
                    else
                    {
                        //filter only the numbers
                        tagText = tagText.Substring(tagText.IndexOf(':') + 1);
                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " CommVideoCall toDial " + tagText);

                        oMELMEFENApi.CommVideoCall(tagText);
                    }

                }

            }
        }


        private void cbChat_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Passes whatever getSelectedItems returns to CommIM, ignoring isPhone, so any numbers
            // in the table go along with the IDs.
            if (oMELMEFENApi == null)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " cbChat_Click MELMEFENApi object is NULL ");
            }
            else
            {
                bool bisPhone = false;
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbChat_Click:");

                string email = getSelectedItems(dtCurrentSelectedMELMEFENContacts, out bisPhone);

                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbChat_Click address " + email);
                //Active Communicaton use the session ID not the email address internally
                oMELMEFENApi.CommIM(email);
            }
        }
        private void cbCallFromComputer_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {

            // Same scheme as cbCallFromPhone_Click, but with the VoIP methods.
            if (oMELMEFENApi == null)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbCallFromComputer_Click MELMEFENApi object is NULL ");
            }
            else
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbCallFromComputer_Click:");

                string tagText = Ctrl.Tag; // is of the form: "CALL#IM" or "CALL#<phone number>:<phone number>"
                if (tagText != string.Empty)
                {
                    if (tagText == "IM")
                    {
                        bool bisPhone = false;
                        string listOfIMs = getSelectedItems(dtCurrentSelectedMELMEFENContacts, out bisPhone);

                        Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, "cbCallFromComputer_Click address " + listOfIMs);
                        if (bisPhone)
                            oMELMEFENApi.CommVoIPCall(listOfIMs);
                        else
                            oMELMEFENApi.CommVoIPCall_ID(listOfIMs);
                    }
                    else
                    {
                        //filter only the numbers
                        tagText = tagText.Substring(tagText.IndexOf(':') + 1);

                        oMELMEFENApi.CommVoIPCall(tagText);
                    }
                }
            }
        }




        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(global::Microsoft.Office.Tools.Outlook.Factory factory, global::System.IServiceProvider serviceProvider)
            : 
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            // Built here so that initAddIn can call setHandler on it, and the timer tick can
            // attach it to a window.
            messageHandler = new MessageHandler();

            // Interval of the first tick, after which startup is treated as complete.
            m_startupCompleted = new System.Timers.Timer(3000);
            m_currentSelectedPhoneNumberList = new List<string>();

            m_addinRegRoot = string.Empty;
            m_OutlookContactsCache = new Dictionary<string, Outlook.ContactItem>();
            oContactsFolder = null;
            oContactItems = null;
            oCurrentExplorer = null;

            // Created without columns; initAddIn adds them, and nothing may add rows before it
            // runs.
            dtCurrentSelectedObjects = new System.Data.DataTable();
            dtCurrentSelectedMELMEFENContacts = new System.Data.DataTable();

            bChatEnabled = false;
            bStartUpCompleted = false;
            bCallFromComputerEnabled = false;
            bCallFromPhoneEnabled = false;
            bVideoCallEnabled = false;
            bcanContactTOIM = false;
            bShareEnabled = false;
            // Stays false until ThisAddIn_Startup sets it true.
            bVisible = false;
            // Passed for the optional COM arguments of CommandBarControls.Add.
            missing = System.Type.Missing;
            // Set before Initialize, because InitializeControls creates the task-pane collection
            // through Globals.Factory.
            Globals.Factory = factory;
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            // Application and Globals.ThisAddIn are set here, before FinishInitialization runs
            // InternalStartup and Startup; the many calls through Globals.ThisAddIn.Application
            // depend on this.
            this.Application = this.GetHostItem<global::Microsoft.Office.Interop.Outlook.Application>(typeof(global::Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            
			global::System.Windows.Forms.Application.EnableVisualStyles();
			this.InitializeCachedData();
			this.InitializeControls();
			this.InitializeComponents();
			this.InitializeData();
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            // InternalStartup runs first so that the Startup and Shutdown handlers are attached
            // before OnStartup raises Startup.
            this.InternalStartup();
            this.OnStartup();
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            // With no data host there is no cached data to load.
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            // Paired with EndInitialization, which ends the two in the opposite order.
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            // Ends the task panes first, then the add-in itself.
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
			// Uses the factory that the constructor stored in Globals.Factory.
			this.CustomTaskPanes = 
				Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            // The task panes are disposed before the base shutdown runs.
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
        
        /// <summary>
        /// AxHost's GetIPictureDispFromPicture and GetPictureFromIPicture are protected static, so
        /// a subclass is needed to call them. The private constructor keeps the class from being
        /// created.
        /// </summary>
        internal class AxHostConverter : System.Windows.Forms.AxHost
        {
            private AxHostConverter() : 
                    base("")
            {
            }
            /// <summary>
            /// Converts a managed Image into a COM IPictureDisp.
            /// </summary>
            public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
            {
                return ((stdole.IPictureDisp)(System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image)));
            }
            /// <summary>
            /// Converts a COM IPictureDisp back into a managed Image.
            /// </summary>
            public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp pictureDisp)
            {
                return System.Windows.Forms.AxHost.GetPictureFromIPicture(pictureDisp);
            }
        }
        #endregion

        /// <summary>
        /// Subclasses the Outlook main window once searchMainWindowAndHook calls AssignHandle, and
        /// turns WM_COPYDATA text that contains '@' into a call through
        /// callContactNumberFromMailId.
        /// </summary>
        internal class MessageHandler : NativeWindow
        {

            /// <summary>
            /// Must be called before messages arrive; until then WM_COPYDATA is only passed on to
            /// the window.
            /// </summary>
            public void setHandler(AlriLin.ThisAddIn tmpObj)
            {
                m_handlerClass = tmpObj;
            }
            /// <summary>
            /// Every message, WM_COPYDATA included, still reaches the original window procedure
            /// through DefWndProc, so Outlook's own handling is kept.
            /// </summary>
            protected override void WndProc(ref  Message m)
            {
                switch (m.Msg)
                {
                    case WM_COPYDATA:
                        if (m_handlerClass != null)
                        {
                            // The COPYDATASTRUCT sits in memory the system provides only while
                            // this message is being handled, so the string is copied out here.
                            COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                            string strData = cds.lpData;
                            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " WndProc received : " + strData);
                            // Only text containing '@' is acted on; any other text is logged and
                            // ignored.
                            if (strData.Contains("@"))
                            {
                                m_handlerClass.callContactNumberFromMailId(strData);
                            }
                        }

                        break;
                }

                this.DefWndProc(ref  m);

                // WM_NCDESTROY
                if (m.Msg == 0x0082)
                    ReleaseHandle();

            }

            /// <summary>
            /// The add-in instance to call back; it stays null until setHandler is called.
            /// </summary>
            private AlriLin.ThisAddIn m_handlerClass;

            public MessageHandler()
            {
                m_handlerClass = null;
            }
            
        }
    }



}

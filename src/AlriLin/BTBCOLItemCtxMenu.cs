/*
 * Supplies the ribbon XML and the callbacks for context menus and dynamic submenus that start
 * chat, call, phone call, video call and share actions through the add-in's melmefenApi.
 * GetCustomUI loads the embedded XML and Ribbon_Load keeps the IRibbonUI. Outlook then calls
 * IsVisible, the label, icon and enable getters, getXmlContent for dynamic menus, and the click
 * handlers. IsVisible hands the current selection to the add-in, and the later callbacks read the
 * add-in's flags and phone list. The selected-text handlers share m_SelectedPhoneNumberFromEmail:
 * the label callback fills it and the IDctx click handlers dial it.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing;
using Microsoft.Office.Interop.Outlook;
using System.Reflection;
using System.Resources;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AlriLin
{
    /// <summary>
    /// Runs after activation of each explorer window, 
    /// Creates a dynamic content menu of commuitor options for outlook selected email
    /// Determines whether or not to display the menu based on selected mail recipient 
    /// </summary>
    [ComVisible(true)]
    public partial class BTBCOLItemCtxMenu : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Set by Ribbon_Load and null until then; IsVisible and invalidateThisRibbon both use it
        /// to make Outlook query the controls again.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// IsVisible runs once per context-menu control, and the selection is collected only on the
        /// first call of each group of 5; this count must match the number of controls whose
        /// visibility callback is IsVisible.
        /// </summary>
        const int m_MaxIsVisibleCanCall = 5;
        private int m_currIsVisibleCalledNum;
        /// <summary>
        /// Text last read from the mail editor's selection, with line breaks removed. It starts
        /// empty, so an IDctx click before any label callback sends an empty string.
        /// </summary>
        private string m_SelectedPhoneNumberFromEmail;
        /// <summary>
        /// Keeps the add-in reference that the callbacks read flags, selection results and
        /// melmefenApi from.
        /// </summary>
        public BTBCOLItemCtxMenu(ThisAddIn thisAddinRef)
        {
            m_currIsVisibleCalledNum = 0;
            m_SelectedPhoneNumberFromEmail = "";
            m_thisAddinRef = thisAddinRef;
        }


        /// <summary>
        /// This eventhander is called for outlook to decide if the button/dynamic menu visible for Activated explorer/window
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool IsVisible(Office.IRibbonControl control)
        {
            // Any exception is logged and the add-in's current bVis is still returned. This
            // includes the NullReferenceException raised when ribbon is null because Ribbon_Load
            // has not run.
            try
            {
                //Outlook bug -- code inside the try doesn't get executed if command didn't used to have visible enabled when ribbon first created
                ribbon.InvalidateControl(control.Id);

                // Post-increment: the first call in a cycle sees 0 and collects; calls 2 to 5
                // reuse that result, and the 5th resets the counter.
                if (m_currIsVisibleCalledNum++ == 0)
                {

                    // The cast uses as, so a context that is not a Selection passes null to
                    // CollectSelection.
                    Outlook.Selection oSel = control.Context as Outlook.Selection;


                    //Collect selected email addresses 
                    m_thisAddinRef.CollectSelection(oSel);

                    //dont redo on mouse over at item likce folder callback also is_visible called
                }

                // If a cycle has fewer than five calls, the counter is not back at 0. The next
                // cycle then starts mid-count and does not collect until the counter has reached 5
                // and been reset.
                if (m_currIsVisibleCalledNum >= m_MaxIsVisibleCanCall)
                    m_currIsVisibleCalledNum = 0;

            }
            catch (System.Exception e)
            {
                Log.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, "Exception in IsVisible : " + e.ToString());
            }

            return m_thisAddinRef.bVis;
        }

        /// <summary>
        /// The icon and label getters return resources without looking at the control. The same
        /// image or text appears on every control that names the callback.
        /// </summary>
        public Image GetCallIcon(Office.IRibbonControl control)
        {
            return Properties.Resources.Call;
        }
        public String GetCallLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.callCMItem;
        }
        public String GetCallIMLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.callCMItem + " IM "; 
        }

        public Image GetChatIcon(Office.IRibbonControl control)
        {
            return Properties.Resources.chat;
        }

        public String GetChatLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.chatCMItem;
        }

        public Image GetCallPhoneIcon(Office.IRibbonControl control)
        {
            return Properties.Resources.CallfromPhone;
        }

        public String GetCallPhoneLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.callPhoneCMItem;
        }

        public Image GetVideoCallIcon(Office.IRibbonControl control)
        {
            return Properties.Resources.VideoCall;
        }

        public String GetVideoCallLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.videoCallCMItem;
        }

        public Image GetShareIcon(Office.IRibbonControl control)
        {
            return Properties.Resources.Share;
        }

        /// <summary>
        /// Builds the call label from the text selected in the mail and caches that text for
        /// IDctxCall_Click, IDctxCallPhone_Click and IDctxVideCall_Click. Those handlers therefore
        /// dial whatever the label last showed.
        /// </summary>
        public String IDmailCtxCallMenu_GetCallLabel(Office.IRibbonControl control)
        {
            // The menu's context is the Inspector showing the mail; its Word editor holds the
            // selected text.
            Outlook.Inspector inspector = control.Context as Outlook.Inspector;
            // With no Inspector context the previous value is kept, so the label and the click
            // handlers reuse the last selection.
            if (inspector != null)
                m_SelectedPhoneNumberFromEmail = ((Microsoft.Office.Interop.Word.Document)inspector.WordEditor).Application.Selection.Text;
            // Carriage returns and line feeds are stripped, so a selection of "555 1234\r\n"
            // becomes "555 1234". This keeps the label on one line and the dialed string free of
            // line breaks.
            m_SelectedPhoneNumberFromEmail = m_SelectedPhoneNumberFromEmail.Replace("\r", "").Replace("\n", "");
            // With a label resource of "Call" and a selection of "555 1234", the result is "Call :
            // 555 1234".
            return GetCallLabel(control) + " : " + m_SelectedPhoneNumberFromEmail;
        }

        public bool IDmailCtxCallMenu_CanEnable(Office.IRibbonControl control)
        {
            // Enabled only when melmefenApi exists and reports both a running client and a
            // messenger connection. A missing API disables the command instead of throwing.
            if (m_thisAddinRef.melmefenApi != null)
                return m_thisAddinRef.melmefenApi.communicatorRunningStatus() && m_thisAddinRef.melmefenApi.isConnectedWithMessenger();
            else
                return false;
        }

        /// <summary>
        /// Builds the XML for a dynamic menu. The control id picks the click and image callbacks.
        /// One button is added for IM to the selected contact when canContactTOIM is set, and one
        /// button per number from GetCurrentSelectedPhoneNumberList.
        /// </summary>
        public string getXmlContent(Office.IRibbonControl control)
        {
            string getItemImageCallback = "";
            string clickHandler = "";
            // Matched by substring, so any id that contains one of these names maps to that name's
            // handlers.
            if (control.Id.Contains("IDDynamicCallMenu"))
            {
                clickHandler = "OnCallMenuClick";
                getItemImageCallback = "GetCallIcon";
            }
            else if (control.Id.Contains("IDDynamicPhoneCallMenu"))
            {
                clickHandler = "OnCallFromPhoneMenuClick";
                getItemImageCallback = "GetCallPhoneIcon";
            }
            else if (control.Id.Contains("IDDynamicVideoMenu"))
            {
                clickHandler = "OnVideoCallMenuClick";
                getItemImageCallback = "GetVideoCallIcon";
            }

            string sXmlMenu = @"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"">";

            List<String> oPhoneStringList = m_thisAddinRef.GetCurrentSelectedPhoneNumberList();
            // iCount keeps ids unique within the menu. With the IM button, IDDynamicCallMenu
            // yields IDDynamicCallMenuSubMenu-0 for IM, then SubMenu-1 and SubMenu-2 for two
            // numbers.
            int iCount = 0;
            // The IM button's onAction puts IM_ before the handler name. For IDDynamicCallMenu
            // this routes to IM_OnCallMenuClick, which reads the selected items rather than a tag.
            if(m_thisAddinRef.canContactTOIM)
                sXmlMenu = sXmlMenu + @"<button id=""" + control.Id + @"SubMenu-" + iCount++ + @""" label="" " + Properties.Resources.toContact + @""" getImage=""" + getItemImageCallback + @"""   onAction=""IM_"+clickHandler+@""" />";
            // With an empty list the menu holds only the IM button, or no buttons at all.
            foreach (string sPhone in oPhoneStringList)
            {
                // The number is escaped for XML, so a quote, ampersand or angle bracket in it
                // stays part of the label and tag.
                string sXmlPhone = System.Security.SecurityElement.Escape(sPhone);
                // The number goes into both label and tag. The XML parser restores the escaped
                // characters, and the On*MenuClick handlers read the tag back.
                sXmlMenu = sXmlMenu + @"<button id=""" + control.Id + @"SubMenu-" + iCount++ + @""" label="" " + sXmlPhone + @"""  tag=""" + sXmlPhone + @"""  getImage=""" + getItemImageCallback + @"""  onAction=""" + clickHandler + @""" />";
            }
            sXmlMenu = sXmlMenu + @"</menu>";
            return sXmlMenu;
        }


        public String GetShareLabel(Office.IRibbonControl control)
        {
            return Properties.Resources.shareCMItem ;
        }

        /// <summary>
        /// Each enable getter returns a flag held by the add-in, so the buttons follow the add-in's
        /// state as of the last time Outlook queried them. invalidateThisRibbon makes Outlook read
        /// them again.
        /// </summary>
        public bool Chat_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bChat;
        }

        public bool Call_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bCallComp;
        }

        public bool CallPhone_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bCall;
        }

        public bool Video_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bVideo;
        }

        public bool Share_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bShare;
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Returns the embedded ribbon XML only when one of the bOutlook2010, bOutlook2013 or
        /// bOutlook2016 flags is set. Otherwise it returns an empty string and no custom UI is
        /// added.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            if (ThisAddIn.bOutlook2013 || ThisAddIn.bOutlook2010 || ThisAddIn.bOutlook2016)
            {
                // GetResourceText returns null when no embedded resource has this name.
                return GetResourceText("AlriLin.BTBCOLItemCtxMenu.xml"); 
            }
            return "";
        }

        #endregion

        #region Ribbon Callbacks
        //Create callback methods here. For more information about adding callback methods, select the Ribbon XML item in Solution Explorer and then press F1

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            // Until this runs, ribbon is null and IsVisible falls into its catch block.
            this.ribbon = ribbonUI;
        }
        
        //Take care of outlook register ribbon in all explorer windows don't use static global refernces so that
        //reclaimed memory
        internal void invalidateThisRibbon()
        {
            // Invalidate makes Outlook call the callbacks of all the custom controls again. Before
            // Ribbon_Load this does nothing.
            if (ribbon != null)
                ribbon.Invalidate();
        }


        /// <summary>
        /// These three handlers dial the text cached by IDmailCtxCallMenu_GetCallLabel, not a fresh
        /// read of the selection.
        /// </summary>
        public void IDctxCall_Click(Office.IRibbonControl control)
        {
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " Call " + m_SelectedPhoneNumberFromEmail);
            m_thisAddinRef.melmefenApi.CommVoIPCall(m_SelectedPhoneNumberFromEmail);
        }

        public void IDctxCallPhone_Click(Office.IRibbonControl control)
        {
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " Call from Phone " + m_SelectedPhoneNumberFromEmail);

            m_thisAddinRef.melmefenApi.CommXsiCall(m_SelectedPhoneNumberFromEmail);
        }

        public void IDctxVideCall_Click(Office.IRibbonControl control)
        {
            Log.logMsg (BTBCOLLogLevel.BTBCOL_TRACE, " Video Call " + m_SelectedPhoneNumberFromEmail);

            m_thisAddinRef.melmefenApi.CommVideoCall (m_SelectedPhoneNumberFromEmail);
        }

        public void IM_OnCallMenuClick(Office.IRibbonControl control)
        {
            bool bEmail = false;
            // getSelectedItems returns the recipients for dtCurMelmefen and sets bEmail.
            string RecipientsName = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out bEmail);
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " IM_OnCallMenuClick Call " + RecipientsName);
            // Email addresses go to CommVoIPCall and anything else goes to the _ID variant. The
            // phone and video handlers below follow the same rule.
            if (bEmail)
                m_thisAddinRef.melmefenApi.CommVoIPCall(RecipientsName);
            else
                m_thisAddinRef.melmefenApi.CommVoIPCall_ID(RecipientsName);
        }

        public void chatBtn_Click(Office.IRibbonControl control)
        {
            bool bEmail = false;
            string RecipientsName = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out bEmail);

            Log.logMsg (BTBCOLLogLevel.BTBCOL_TRACE, " chatBtn_Click chat" + RecipientsName);
            // bEmail is not consulted here; CommIM forwards to the API's ID form of IM.
            m_thisAddinRef.melmefenApi.CommIM (RecipientsName);
        }

        public void IM_OnCallFromPhoneMenuClick(Office.IRibbonControl control)
        {
            bool bEmail = false;
            string RecipientsName = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out bEmail);
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " IM_OnCallFromPhoneMenuClick Call from phone " + RecipientsName);
            if (bEmail)
                m_thisAddinRef.melmefenApi.CommXsiCall(RecipientsName);
            else
                m_thisAddinRef.melmefenApi.CommXsiCall_ID(RecipientsName);
        }

        public void IM_OnVideoCallMenuClick(Office.IRibbonControl control)
        {
            bool bEmail = false;
            string RecipientsName = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out bEmail);
            Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " IM_OnVideoCallMenuClick Video Call " + RecipientsName);
            if (bEmail)
                m_thisAddinRef.melmefenApi.CommVideoCall(RecipientsName);
            else
                m_thisAddinRef.melmefenApi.CommVideoCall_ID(RecipientsName);
        }

        public void OnCallMenuClick(Office.IRibbonControl control)
        {
            String tag = control.Tag;
            // An empty tag dials nothing.
            if (tag != string.Empty)
            {
                // Keeps the text after the first colon, so "tel:5551234" gives "5551234". With no
                // colon, IndexOf returns -1 and the whole tag is kept.
                tag = tag.Substring(tag.IndexOf(':') + 1);
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " OnCallMenuClick Call " + tag);
                m_thisAddinRef.melmefenApi.CommVoIPCall(tag);
            }
        }

        public void OnCallFromPhoneMenuClick(Office.IRibbonControl control)
        {
            String tag = control.Tag;
            if (tag != string.Empty)
            {
                tag = tag.Substring(tag.IndexOf(':') + 1);
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " OnCallFromPhoneMenuClick Call from phone" + tag);
                m_thisAddinRef.melmefenApi.CommXsiCall(tag);
            }
        }
        public void OnVideoCallMenuClick(Office.IRibbonControl control)
        {
            String tag = control.Tag;
            if (tag != string.Empty)
            {
                tag = tag.Substring(tag.IndexOf(':') + 1);
                Log.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, " OnVideoCallMenuClick Video call " + tag);
                m_thisAddinRef.melmefenApi.CommVideoCall(tag);
            }

        }

        public void shareBtn_Click(Office.IRibbonControl control)
        {
            bool bEmail = false;
            string RecipientsName = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out bEmail);
            // CommShare forwards to the API's web-collaboration call whatever bEmail says.
            m_thisAddinRef.melmefenApi.CommShare(RecipientsName);
        }



        #endregion

        #region Helpers

        /// <summary>
        /// Finds a manifest resource by a case-insensitive name match and returns its whole text,
        /// or null when no name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The using block disposes the reader and with it the resource stream.
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion

    }
}

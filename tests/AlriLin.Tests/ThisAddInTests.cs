/*
 * Checks ThisAddIn's event handling and selection logic on the shared Outlook 16 fixture.
 * CollectSelection turns the explorer selection into rows of dtCurMelmefen and a set of flags,
 * which the tests read back with GetCurrentSelectedPhoneNumberList. Some tests reach private
 * members by reflection: the contacts cache, the message window and its structure. Others swap
 * melmefenApi, the client file or Log fields and restore them in finally, because later tests
 * reuse the same add-in.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CommunicatorApi;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AlriLin.Tests
{
    [Collection("AddIn")]
    public class ThisAddInTests
    {
        private readonly OutlookFixture f;
        public ThisAddInTests(Outlook2016 fixture) { f = fixture; }

        private static Outlook.OlDefaultFolders Inbox = Outlook.OlDefaultFolders.olFolderInbox;

        [Fact]
        public void StartupCreatesAndInitialisesTheClientApiOnTheFirstTick()
        {
            Assert.True(ThisAddIn.bOutlook2016);
            Assert.NotNull(f.AddIn.melmefenApi);
            Assert.True(f.AddIn.melmefenApi.isConnectedWithMessenger());
        }

        [Fact]
        public void SelectionChangeCollectsTheSelectionAndFolderSwitchIsLogged()
        {
            // SelectionChange is expected to collect the new selection and invalidate the ribbon,
            // leaving the flags on for Ann's mail. Her numbers come out labelled, business before
            // mobile.
            int before = f.RibbonUI.Invalidations;
            f.Select(Inbox, OutlookFixture.Mail("ann@example.com"));
            f.App.Explorer.SelectionChange();
            Assert.True(f.RibbonUI.Invalidations > before);
            Assert.True(f.AddIn.bVis && f.AddIn.bChat && f.AddIn.bCallComp && f.AddIn.canContactTOIM);
            Assert.Equal(new[] { "Business: 555 0199", "Mobile: 555 0100" }, f.AddIn.GetCurrentSelectedPhoneNumberList());

            string logFile = Log.logFilePath;
            BTBCOLLogLevel level = Log.gCurrentDebugLevel;
            // The log goes to a new file at TRACE level so the folder-switch message can be read
            // back. Both fields are restored afterwards.
            Log.logFilePath = System.IO.Path.GetTempFileName();
            Log.gCurrentDebugLevel = BTBCOLLogLevel.BTBCOL_TRACE;
            try
            {
                f.App.Explorer.FolderSwitch();
                Assert.Contains("CurrentExplorer_Event The current folder is olFolderInbox.", System.IO.File.ReadAllText(Log.logFilePath));
            }
            finally { Log.logFilePath = logFile; Log.gCurrentDebugLevel = level; }
        }

        [Fact]
        public void ContactsCacheFollowsAddChangeAndMoveOut()
        {
            var carolMail = OutlookFixture.Mail("carol@example.com");
            Outlook.MAPIFolder contacts = f.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
            Outlook.Items items = contacts.Items;
            // The cache is a private field, so it is read by reflection and cleared. The test then
            // starts from what the item events add.
            var cache = (System.Collections.IDictionary)typeof(ThisAddIn).GetField("m_OutlookContactsCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.AddIn);
            cache.Clear();
            // A plain object in the folder and a contact without numbers must not stop the lookup.
            // Ann must still be found after the cache was cleared.
            items.Add(new object());
            items.ItemAdd(f.AddContact(new Outlook.ContactItem { Email1Address = "dave@example.com" }));
            f.AddIn.CollectSelection(f.Select(Inbox, OutlookFixture.Mail("ann@example.com")));
            Assert.Equal(new[] { "Business: 555 0199", "Mobile: 555 0100" }, f.AddIn.GetCurrentSelectedPhoneNumberList());
            var carol = f.AddContact(new Outlook.ContactItem { Email1Address = "carol@example.com", HomeTelephoneNumber = "555 0400" });
            items.ItemAdd(carol);
            f.AddIn.CollectSelection(f.Select(Inbox, carolMail));
            Assert.Equal(new[] { "Home: 555 0400" }, f.AddIn.GetCurrentSelectedPhoneNumberList());

            var changed = new Outlook.ContactItem { Application = f.App, Email1Address = "carol@example.com", CarTelephoneNumber = "555 0500" };
            // Replacing Carol in the items and raising ItemChange must refresh her entry, so the
            // car number takes the place of her home number.
            items[items.IndexOf(carol)] = changed;
            items.ItemChange(changed);
            f.AddIn.CollectSelection(f.Select(Inbox, carolMail));
            Assert.Equal(new[] { "Car: 555 0500" }, f.AddIn.GetCurrentSelectedPhoneNumberList());

            bool cancel = false;
            // BeforeItemMove to Deleted Items followed by ItemRemove must drop Carol, leaving no
            // numbers for her mail.
            contacts.BeforeItemMove(changed, f.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems), ref cancel);
            items.Remove(changed);
            items.ItemRemove();
            f.AddIn.CollectSelection(f.Select(Inbox, carolMail));
            Assert.Empty(f.AddIn.GetCurrentSelectedPhoneNumberList());
        }

        [Fact]
        public void CopyDataWithAnAddressDialsThatContactsFirstNumber()
        {
            var field = typeof(ThisAddIn).GetField("messageHandler", BindingFlags.NonPublic | BindingFlags.Instance);
            var handler = (NativeWindow)field.GetValue(f.AddIn);
            // COPYDATASTRUCT is a private nested type, so it is created and filled by reflection.
            // It is then marshalled to unmanaged memory, which finally frees.
            Type cdsType = typeof(ThisAddIn).GetNestedType("COPYDATASTRUCT", BindingFlags.NonPublic);
            object cds = Activator.CreateInstance(cdsType);
            cdsType.GetField("lpData").SetValue(cds, "ann@example.com");
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(cdsType));
            try
            {
                Marshal.StructureToPtr(cds, ptr, false);
                // The message's lParam points at the structure. An address in lpData is expected
                // to dial that contact's first number, Ann's business 555 0199.
                object[] args = { Message.Create(IntPtr.Zero, 0x004A, IntPtr.Zero, ptr) };
                MethodInfo wndProc = handler.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                string output = OutlookFixture.Capture(() => wndProc.Invoke(handler, args));
                Assert.Contains("client: CommVoIPCall( 555 0199)", output);
            }
            finally { Marshal.FreeHGlobal(ptr); }
        }

        [Fact]
        public void ShutdownReleasesTheClient()
        {
            try
            {
                ((IEntryPoint)f.AddIn).OnShutdown();
                // After OnShutdown the client must report not running. finally rewrites the client
                // file and calls Init so later tests get a connected client again.
                Assert.False(f.AddIn.melmefenApi.communicatorRunningStatus());
            }
            finally
            {
                OutlookFixture.UseClient(OutlookFixture.Client);
                f.AddIn.melmefenApi.Init();
            }
        }

        [Fact]
        public void MenuIsHiddenForOtherItemsAndInExcludedFolders()
        {
            // CollectSelection returns -1 with bVis false for a plain object and for mail in each
            // of the six listed folders. A contact in the Contacts folder counts as one item and
            // shows the menu.
            Assert.Equal(-1, f.AddIn.CollectSelection(f.Select(Inbox, new object())));
            Assert.False(f.AddIn.bVis);
            foreach (var folder in new[] { Outlook.OlDefaultFolders.olFolderDeletedItems, Outlook.OlDefaultFolders.olFolderDrafts,
                Outlook.OlDefaultFolders.olFolderJournal, Outlook.OlDefaultFolders.olFolderOutbox,
                Outlook.OlDefaultFolders.olFolderSentMail, Outlook.OlDefaultFolders.olFolderJunk })
            {
                Assert.Equal(-1, f.AddIn.CollectSelection(f.Select(folder, OutlookFixture.Mail("ann@example.com"))));
                Assert.False(f.AddIn.bVis);
            }
            Assert.Equal(1, f.AddIn.CollectSelection(f.Select(Outlook.OlDefaultFolders.olFolderContacts, f.Ann)));
            Assert.True(f.AddIn.bVis);
        }

        /// <summary>
        /// Swaps in a new BTBCAPI read from the given client lines and collects one item. It
        /// returns bChat, bCallComp, bCall, bVideo, bShare and canContactTOIM in that order, and
        /// the original api is put back even on failure.
        /// </summary>
        private bool[] FlagsWithClient(string client, object item)
        {
            BTBCAPI api = f.AddIn.melmefenApi;
            try
            {
                OutlookFixture.UseClient(client);
                f.AddIn.melmefenApi = new BTBCAPI();
                f.AddIn.melmefenApi.Init();
                f.AddIn.CollectSelection(f.Select(Inbox, item));
                return new[] { f.AddIn.bChat, f.AddIn.bCallComp, f.AddIn.bCall, f.AddIn.bVideo, f.AddIn.bShare, f.AddIn.canContactTOIM };
            }
            finally { f.AddIn.melmefenApi = api; }
        }

        [Fact]
        public void OptionsFollowTheClientStatusAndSessionCapabilities()
        {
            var mail = OutlookFixture.Mail("ann@example.com");
            // Without the connected line, or with an empty file, every flag is off. Session 1
            // turns on only bChat, and the full client file turns on all six.
            Assert.All(FlagsWithClient("session|61\ncontact|ann@example.com|7|61", mail), Assert.False);
            Assert.All(FlagsWithClient("", mail), Assert.False);
            Assert.Equal(new[] { true, false, false, false, false, false }, FlagsWithClient("connected\nsession|1\ncontact|ann@example.com|7|61", mail));
            Assert.Equal(new[] { true, true, true, true, true, true }, FlagsWithClient(OutlookFixture.Client, mail));
        }

        [Fact]
        public void ContactReachedByPhoneOnlyTurnsChatShareAndContactEntryOff()
        {
            // Bob has no address, so only the three call flags stay on. His row holds his mobile
            // number with its leading space in the email column.
            Assert.Equal(1, f.AddIn.CollectSelection(f.Select(Outlook.OlDefaultFolders.olFolderContacts, f.Bob)));
            Assert.False(f.AddIn.bChat || f.AddIn.bShare || f.AddIn.canContactTOIM);
            Assert.True(f.AddIn.bCallComp && f.AddIn.bCall && f.AddIn.bVideo);
            Assert.Equal(" 555 0300", (string)f.AddIn.dtCurMelmefen.Rows[0]["email"]);
        }

        [Fact]
        public void EachSelectedItemIsLookedUpForItsAddressOrNumber()
        {
            // A contact with an empty IMAddress is looked up by Email1Address.
            var erin = new Outlook.ContactItem { Email1Address = "ann@example.com", Email1AddressType = "SMTP", IMAddress = "" };
            Assert.Equal(1, f.AddIn.CollectSelection(f.Select(Outlook.OlDefaultFolders.olFolderContacts, erin)));
            Assert.Equal("ann@example.com", (string)f.AddIn.dtCurMelmefen.Rows[0]["email"]);

            var frank = f.AddContact(new Outlook.ContactItem { Email1Address = "frank@example.com", MobileTelephoneNumber = "555 0600" });
            f.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.ItemAdd(frank);
            // Each mail gets its own row. Frank's row holds his mobile number, and bChat and
            // bShare are off for the selection as a whole.
            Assert.Equal(2, f.AddIn.CollectSelection(f.Select(Inbox, OutlookFixture.Mail("ann@example.com"), OutlookFixture.Mail("frank@example.com"))));
            Assert.Equal(" 555 0600", (string)f.AddIn.dtCurMelmefen.Rows[1]["email"]);
            Assert.False(f.AddIn.bChat || f.AddIn.bShare);
        }

        [Fact]
        public void ExchangeSenderResolvesToItsSmtpAddress()
        {
            // An EX sender is resolved through the session's Exchange directory to Ann's SMTP
            // address, so chat becomes available.
            f.AddIn.CollectSelection(f.Select(Inbox, OutlookFixture.Mail("/o=Org/cn=ann", "EX")));
            Assert.Equal("ann@example.com", (string)f.AddIn.dtCurMelmefen.Rows[0]["email"]);
            Assert.True(f.AddIn.bChat);
        }
    }
}

/*
 * Drives BTBCOLItemCtxMenu of the shared Outlook 16 fixture the way Office does: callbacks are
 * called by the names its XML gives, with a RibbonControl carrying id, context and tag. Several
 * tests first select Ann's mail and run CollectSelection so the add-in holds her contact. They
 * then compare the line the client prints with the expected Comm call. The fixture is shared, so
 * each test sets up the selection it needs.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AlriLin.Tests
{
    [Collection("AddIn")]
    public class RibbonMenuTests
    {
        private static readonly XNamespace Ui = "http://schemas.microsoft.com/office/2009/07/customui";
        private readonly OutlookFixture f;
        public RibbonMenuTests(Outlook2016 fixture) { f = fixture; }

        /// <summary>Calls a ribbon callback by the name the XML gives it, as Office does.</summary>
        private object Call(string callback, string id, object context = null, string tag = null)
        {
            var control = new RibbonControl { Id = id, Context = context, Tag = tag };
            // The method is found by name and an IRibbonControl parameter, as Office binds
            // callbacks. A callback name with no such public method gives null here and fails on
            // Invoke.
            return typeof(BTBCOLItemCtxMenu).GetMethod(callback, new[] { typeof(Office.IRibbonControl) }).Invoke(f.Ribbon, new object[] { control });
        }

        private string Click(string callback, string id, object context = null, string tag = null)
        {
            return OutlookFixture.Capture(() => Call(callback, id, context, tag)).Trim();
        }

        private Outlook.Selection SelectAnnsMail()
        {
            var selection = f.Select(Outlook.OlDefaultFolders.olFolderInbox, OutlookFixture.Mail("ann@example.com"));
            f.AddIn.CollectSelection(selection);
            return selection;
        }

        [Fact]
        public void GetCustomUIServesTheMenuWhoseCallbacksAllExist()
        {
            XDocument ui = XDocument.Parse(f.Ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            Assert.Equal("Ribbon_Load", (string)ui.Root.Attribute("onLoad"));
            // Ids must be unique, and every get* or onAction attribute must name a public
            // IRibbonControl method. Each of the three context menus must have five controls whose
            // getVisible is IsVisible.
            var ids = ui.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
            Assert.Equal(ids.Count, ids.Distinct().Count());
            foreach (var attribute in ui.Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName == "onAction"))
                Assert.NotNull(typeof(BTBCOLItemCtxMenu).GetMethod(attribute.Value, new[] { typeof(Office.IRibbonControl) }));
            foreach (string menu in new[] { "ContextMenuMailItem", "ContextMenuContactItem", "ContextMenuMultipleItems" })
                Assert.Equal(5, ui.Descendants(Ui + "contextMenu").Single(m => (string)m.Attribute("idMso") == menu)
                    .Elements().Count(e => (string)e.Attribute("getVisible") == "IsVisible"));
        }

        [Fact]
        public void OneMenusFiveIsVisibleCallsCollectOnceAndDynamicMenusListTheNumbers()
        {
            var selection = f.Select(Outlook.OlDefaultFolders.olFolderInbox, OutlookFixture.Mail("ann@example.com"));
            Assert.True((bool)Call("IsVisible", "IDChatBtnMail", selection));
            // The explorer now shows Sent Items, which on its own hides the menu (see
            // AMailInSentItemsHidesTheMenu). The next four IsVisible calls still return true, so
            // the first call's result serves all five controls of a menu.
            f.Select(Outlook.OlDefaultFolders.olFolderSentMail, OutlookFixture.Mail("ann@example.com"));
            for (int i = 0; i < 4; i++)
                Assert.True((bool)Call("IsVisible", "IDDynamicCallMenuMail", selection));
            Assert.True((bool)Call("Call_Enable", "IDDynamicCallMenuMail"));
            Assert.Equal("Call", Call("GetCallLabel", "IDDynamicCallMenuMail"));
            Assert.NotNull(Call("GetCallIcon", "IDDynamicCallMenuMail"));

            SelectAnnsMail();
            // After CollectSelection the phone-call submenu holds one IM entry without a tag, then
            // one button per number tagged with its label. Each of the three has its own id.
            XElement menu = XElement.Parse((string)Call("getXmlContent", "IDDynamicPhoneCallMenuMail"));
            var buttons = menu.Elements().ToList();
            Assert.Equal(new[] { "IM_OnCallFromPhoneMenuClick", "OnCallFromPhoneMenuClick", "OnCallFromPhoneMenuClick" }, buttons.Select(b => (string)b.Attribute("onAction")));
            Assert.Equal(new[] { null, "Business: 555 0199", "Mobile: 555 0100" }, buttons.Select(b => (string)b.Attribute("tag")));
            Assert.Equal(3, buttons.Select(b => (string)b.Attribute("id")).Distinct().Count());
        }

        [Fact]
        public void ChatReachesTheClientWithTheContactsId()
        {
            SelectAnnsMail();
            Assert.Equal("client: CommIM_ID(7)", Click("chatBtn_Click", "IDChatBtnMail"));
        }

        [Fact]
        public void CallingTheSelectionUsesIdsForAddressesAndNumbersForPhoneOnlyContacts()
        {
            SelectAnnsMail();
            // For a contact with an address, the _ID variants receive 7, the id the client file
            // gives Ann. Bob has only a mobile number, so his phone entry dials the number itself,
            // leading space included.
            Assert.Equal("client: CommVoIPCall_ID(7)", Click("IM_OnCallMenuClick", "IDDynamicCallMenuMailSubMenu-0"));
            Assert.Equal("client: CommXsiCall_ID(7)", Click("IM_OnCallFromPhoneMenuClick", "IDDynamicPhoneCallMenuMailSubMenu-0"));
            Assert.Equal("client: CommVideoCall_ID(7)", Click("IM_OnVideoCallMenuClick", "IDDynamicVideoMenuMailSubMenu-0"));
            f.AddIn.CollectSelection(f.Select(Outlook.OlDefaultFolders.olFolderContacts, f.Bob));
            Assert.Equal("client: CommXsiCall( 555 0300)", Click("IM_OnCallFromPhoneMenuClick", "IDDynamicPhoneCallMenuContactSubMenu-0"));
        }

        [Fact]
        public void AListedNumberIsDialledFromItsTag()
        {
            // These handlers need no selection. The number comes from the tag: "Mobile: 555 0100"
            // loses its label and colon and keeps the space, giving " 555 0100".
            Assert.Equal("client: CommVoIPCall( 555 0100)", Click("OnCallMenuClick", "IDDynamicCallMenuMailSubMenu-2", tag: "Mobile: 555 0100"));
            Assert.Equal("client: CommXsiCall( 555 0100)", Click("OnCallFromPhoneMenuClick", "IDDynamicPhoneCallMenuMailSubMenu-2", tag: "Mobile: 555 0100"));
            Assert.Equal("client: CommVideoCall( 555 0100)", Click("OnVideoCallMenuClick", "IDDynamicVideoMenuMailSubMenu-2", tag: "Mobile: 555 0100"));
        }

        [Fact]
        public void ShareReachesTheClientsWebCollaboration()
        {
            SelectAnnsMail();
            Assert.Equal("client: CommWebCollab(7)", Click("shareBtn_Click", "IDShareBtnMail"));
        }

        [Fact]
        public void TheNumberSelectedInAnOpenMailIsDialled()
        {
            // In an open mail the number is the Word editor's selected text. Its trailing "\r\n"
            // is dropped both in the label and in each dial call.
            var document = new Microsoft.Office.Interop.Word.Document();
            document.Application.Selection.Text = "555 0600\r\n";
            var inspector = new Outlook.Inspector { CurrentItem = OutlookFixture.Mail("ann@example.com"), WordEditor = document };
            Assert.Equal("Call : 555 0600", Call("IDmailCtxCallMenu_GetCallLabel", "IDmailCtxCallMenu", inspector));
            Assert.True((bool)Call("IDmailCtxCallMenu_CanEnable", "IDmailCtxCallMenu", inspector));
            Assert.Equal("client: CommVoIPCall(555 0600)", Click("IDctxCall_Click", "IDctxCall", inspector));
            Assert.Equal("client: CommXsiCall(555 0600)", Click("IDctxCallPhone_Click", "IDctxCallPhone", inspector));
            Assert.Equal("client: CommVideoCall(555 0600)", Click("IDctxVideCall_Click", "IDctxVideCall", inspector));
        }

        [Fact]
        public void AMailInSentItemsHidesTheMenu()
        {
            var selection = f.Select(Outlook.OlDefaultFolders.olFolderSentMail, OutlookFixture.Mail("ann@example.com"));
            // Five calls, one per control of the menu, each return false for mail in Sent Items.
            for (int i = 0; i < 5; i++)
                Assert.False((bool)Call("IsVisible", "IDChatBtnMail", selection));
        }
    }
}

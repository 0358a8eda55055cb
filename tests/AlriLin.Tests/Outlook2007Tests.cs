/*
 * Runs the add-in with Outlook version 12, where the item context menu is built from command bar
 * controls and GetCustomUI returns an empty string. Scenario builds an OutlookFixture, shows the
 * menu for Ann's mail, and turns each control into a line of caption, Enabled and popup captions
 * with tags. It then clicks one entry and returns the lines. The test compares those lines and
 * unloads the domain in finally, so the statics set there are discarded.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Xunit;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AlriLin.Tests
{
    public class Outlook2007Tests
    {
        /// <summary>Runs in an AppDomain of its own, since the version flags and Globals.ThisAddIn are static.</summary>
        public class Scenario : MarshalByRefObject
        {
            public string[] RightClickAnnsMailAndCallHerMobileFromThePhone()
            {
                var f = new OutlookFixture("12");
                var bar = new Office.CommandBar();
                f.App.ItemContextMenuDisplay(bar, f.Select(Outlook.OlDefaultFolders.olFolderInbox, OutlookFixture.Mail("ann@example.com")));
                var lines = bar.Controls.Select(c => c.Caption + " " + c.Enabled + (c is Office.CommandBarPopup
                    ? " [" + string.Join(", ", ((Office.CommandBarPopup)c).Controls.Select(b => b.Caption + "=" + b.Tag)) + "]" : "")).ToList();
                // Controls[2] is the third top-level entry, the "Call from phone" popup. Its
                // Controls[2] is the Mobile button after Contact and Business, so the click should
                // reach CommXsiCall with 555 0100.
                var mobile = (Office.CommandBarButton)((Office.CommandBarPopup)bar.Controls[2]).Controls[2];
                bool cancel = false;
                lines.Add(OutlookFixture.Capture(() => mobile.Click(mobile, ref cancel)).Trim());
                lines.Add("custom UI: \"" + f.Ribbon.GetCustomUI("Microsoft.Outlook.Explorer") + "\"");
                ((IEntryPoint)f.AddIn).OnShutdown();
                return lines.ToArray();
            }
        }

        [Fact]
        public void CommandBarMenuListsTheContactAndNumbersAndDialsTheClickedOne()
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            AppDomain domain = AppDomain.CreateDomain("Outlook2007", null, setup);
            try
            {
                // The Scenario object lives in the new domain and is used here through a proxy.
                // Only the returned string array crosses back.
                var scenario = (Scenario)domain.CreateInstanceAndUnwrap(typeof(Scenario).Assembly.FullName, typeof(Scenario).FullName);
                Assert.Equal(new[]
                {
                    "Chat True",
                    "Call True [Contact=CALL#IM, Business: 555 0199=CALL#Business: 555 0199, Mobile: 555 0100=CALL#Mobile: 555 0100]",
                    "Call from phone True [Contact=CALLFROMPHONE#IM, Business: 555 0199=CALLFROMPHONE#Business: 555 0199, Mobile: 555 0100=CALLFROMPHONE#Mobile: 555 0100]",
                    "Video call True [Contact=VIDEOCALL#IM, Business: 555 0199=VIDEOCALL#Business: 555 0199, Mobile: 555 0100=VIDEOCALL#Mobile: 555 0100]",
                    "client: CommXsiCall( 555 0100)",
                    "custom UI: \"\"",
                }, scenario.RightClickAnnsMailAndCallHerMobileFromThePhone());
            }
            finally { AppDomain.Unload(domain); }
        }
    }
}

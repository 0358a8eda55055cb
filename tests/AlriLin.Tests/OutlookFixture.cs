/*
 * Builds an Outlook application with an inbox, contacts Ann and Bob, and an Exchange directory
 * entry for Ann. It writes a client file and starts ThisAddIn through its IEntryPoint steps, so
 * tests can drive the add-in as Outlook would. The version argument is written to the registry's
 * CurVer value before the add-in starts. Outlook2016 is shared through the AddIn collection, so
 * its add-in and contacts persist across those test classes. The assembly attribute turns off
 * parallel runs because the tests share static and registry state.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Threading;
using AlriLin;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;
using Xunit;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlriLin.Tests
{
    /// <summary>
    /// Starts the add-in once per AppDomain as Outlook does (Globals.ThisAddIn can be set once), with
    /// the stand-in Outlook and a client file that knows Ann.
    /// </summary>
    public class OutlookFixture : MarshalByRefObject
    {
        /// <summary>
        /// ThisAddInTests expects a client file of this shape to turn every option on for Ann's
        /// mail. The same lines without "connected" turn them all off.
        /// </summary>
        public const string Client = "connected\nsession|61\ncontact|ann@example.com|7|61\n";
        public readonly Outlook.Application App = new Outlook.Application();
        public readonly RibbonUI RibbonUI = new RibbonUI();
        public ThisAddIn AddIn;
        public BTBCOLItemCtxMenu Ribbon;
        public Outlook.ContactItem Ann, Bob;

        public OutlookFixture(string version)
        {
            Registry.SetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", "", "Outlook.Application." + version);
            UseClient(Client);
            Ann = AddContact(new Outlook.ContactItem { FullName = "Ann", Email1Address = "ann@example.com", IMAddress = "ann@example.com", BusinessTelephoneNumber = "555 0199", MobileTelephoneNumber = "555 0100" });
            Bob = AddContact(new Outlook.ContactItem { FullName = "Bob", MobileTelephoneNumber = "555 0300" });
            App.Session.ExchangeDirectory["/o=Org/cn=ann"] = "ann@example.com";

            var services = new ServiceContainer();
            services.AddService(typeof(Outlook.Application), App);
            AddIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), services);
            Ribbon = (BTBCOLItemCtxMenu)AddIn.RequestService(typeof(Office.IRibbonExtensibility).GUID);
            IEntryPoint entry = AddIn;
            entry.Initialize();
            entry.InitializeDataBindings();
            entry.FinishInitialization();
            Ribbon.Ribbon_Load(RibbonUI);
            // melmefenApi may still be null after FinishInitialization, so the constructor polls
            // up to 100 times at 100 ms, ten seconds in all.
            for (int i = 0; i < 100 && AddIn.melmefenApi == null; i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// The environment variable is process-wide, so each call replaces the client file for
        /// every later Init until the next UseClient.
        /// </summary>
        public static void UseClient(string lines)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, lines);
            Environment.SetEnvironmentVariable("MELMEFEN_CLIENT", file);
        }

        public Outlook.ContactItem AddContact(Outlook.ContactItem contact)
        {
            contact.Application = App;
            App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Add(contact);
            return contact;
        }

        public static Outlook.MailItem Mail(string sender, string type = "SMTP")
        {
            return new Outlook.MailItem { SenderName = sender, SenderEmailAddress = sender, SenderEmailType = type };
        }

        /// <summary>Shows items of a folder as selected in the explorer and returns the selection.</summary>
        public Outlook.Selection Select(Outlook.OlDefaultFolders folder, params object[] items)
        {
            App.Explorer.CurrentFolder = App.Session.GetDefaultFolder(folder);
            App.Explorer.Selection = new Outlook.Selection();
            App.Explorer.Selection.AddRange(items);
            return App.Explorer.Selection;
        }

        /// <summary>
        /// The client's calls show up as "client: ..." lines on the console, so Console.Out is
        /// swapped for a StringWriter while the action runs. The old writer is restored even if the
        /// action throws.
        /// </summary>
        public static string Capture(Action action)
        {
            TextWriter old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }
    }

    public class Outlook2016 : OutlookFixture
    {
        public Outlook2016() : base("16") { }
    }

    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<Outlook2016> { }

    public class RibbonUI : Office.IRibbonUI
    {
        /// <summary>
        /// Counts Invalidate calls so a test can see that a selection change asked the ribbon to
        /// refresh.
        /// </summary>
        public int Invalidations;
        public void Invalidate() { Invalidations++; }
        public void InvalidateControl(string ControlID) { }
    }

    public class RibbonControl : Office.IRibbonControl
    {
        public string Id { get; set; }
        public object Context { get; set; }
        public string Tag { get; set; }
    }
}

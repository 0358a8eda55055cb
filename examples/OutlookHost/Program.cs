// The start: plays Outlook's part and no more. Reads a mailbox file, registers the Outlook version,
// loads the add-in as Outlook would (VSTO's start sequence, the ribbon object, GetCustomUI and its
// onLoad), then runs the commands read from standard input and prints what Outlook would show.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AlriLin;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Win32;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Item type for "note" mailbox lines. Describe treats any item that is neither a mail nor a
    /// contact as a Note, so the cast there fails for any other type.
    /// </summary>
    class Note
    {
        public string Subject;
    }

    /// <summary>
    /// Handed to the add-in's onLoad callback. Its invalidation methods do nothing because
    /// ShowControls asks every get callback again each time a menu is shown.
    /// </summary>
    class RibbonUI : Office.IRibbonUI
    {
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) { }
    }

    /// <summary>
    /// The control passed to every ribbon callback. Its Context is the explorer's selection, or an
    /// Inspector for the "text" command.
    /// </summary>
    class RibbonControl : Office.IRibbonControl
    {
        public string Id { get; set; }
        public object Context { get; set; }
        public string Tag { get; set; }
    }

    static class Program
    {
        /// <summary>
        /// Schema name under which Contact stores the entry id of an EX contact's address entry in
        /// its PropertyAccessor.
        /// </summary>
        const string EMAIL1_ORIGINAL_ENTRY_ID = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80850102";

        /// <summary>
        /// Folder names as used by mailbox lines and the "folder" command. An unknown name throws
        /// KeyNotFoundException: during loading that ends the program, and in a command it is
        /// printed as an error.
        /// </summary>
        static readonly Dictionary<string, Outlook.OlDefaultFolders> FolderNames = new Dictionary<string, Outlook.OlDefaultFolders>
        {
            { "Inbox", Outlook.OlDefaultFolders.olFolderInbox }, { "Sent Items", Outlook.OlDefaultFolders.olFolderSentMail },
            { "Deleted Items", Outlook.OlDefaultFolders.olFolderDeletedItems }, { "Drafts", Outlook.OlDefaultFolders.olFolderDrafts },
            { "Outbox", Outlook.OlDefaultFolders.olFolderOutbox }, { "Junk E-mail", Outlook.OlDefaultFolders.olFolderJunk },
            { "Journal", Outlook.OlDefaultFolders.olFolderJournal }, { "Contacts", Outlook.OlDefaultFolders.olFolderContacts },
        };

        /// <summary>
        /// The single Application whose Session holds every folder. It is created with the type, so
        /// Main can fill folders before the add-in starts.
        /// </summary>
        static readonly Outlook.Application App = new Outlook.Application();
        static ThisAddIn addIn;
        /// <summary>
        /// Stays null when the add-in gives no ribbon object; customUI is then null too, and every
        /// context menu shows "(no add-in items)".
        /// </summary>
        static object ribbon;
        static string customUI;
        /// <summary>
        /// Chooses the Outlook 2007 command bar path for "menu" instead of ribbon context menus.
        /// </summary>
        static bool outlook2007;
        /// <summary>The items of the last menu shown, by id and by label: what a click runs.</summary>
        static readonly Dictionary<string, Action> lastMenu = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns 2 on a wrong argument count and 0 after the command loop ends at quit or end of
        /// input.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: OutlookHost.exe <mailbox file>");
                return 2;
            }
            // Kept unless the mailbox has a version line; when there are several, the last one
            // wins.
            string version = "16";
            // Without this, GetDefaultFolder would name each folder after its enum value.
            foreach (var pair in FolderNames)
                Folder(pair.Value).Name = pair.Key;
            // The other folders keep the stub's default class, IPM.Note.
            Folder(Outlook.OlDefaultFolders.olFolderContacts).DefaultMessageClass = "IPM.Contact";
            // Blank lines are skipped and a line with an unknown first field is ignored. A line
            // with too few fields throws; because loading is outside the loop's try, that ends the
            // program.
            foreach (string line in File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0))
            {
                string[] f = Fields(line);
                if (f[0] == "version") version = f[1];
                else if (f[0] == "contact") Folder(Outlook.OlDefaultFolders.olFolderContacts).Items.Add(Contact(f));
                else if (f[0] == "mail") Folder(FolderNames[f[1]]).Items.Add(new Outlook.MailItem { SenderName = f[2], SenderEmailAddress = f[3], SenderEmailType = f[4], Subject = f[5], Body = f[6] });
                else if (f[0] == "note") Folder(FolderNames[f[1]]).Items.Add(new Note { Subject = f[2] });
                else if (f[0] == "exchange") App.Session.ExchangeDirectory[f[1]] = f[2];
            }

            // With version "12" the default value becomes "Outlook.Application.12".
            Registry.SetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", "", "Outlook.Application." + version);
            outlook2007 = version == "12";
            var services = new ServiceContainer();
            // The Vsto stub's GetHostItem resolves the Application through this container, so it
            // must be registered before the add-in is constructed.
            services.AddService(typeof(Outlook.Application), App);
            addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), services);
            // Asked for before the IEntryPoint calls. It is null when the add-in's
            // CreateRibbonExtensibilityObject returns null.
            ribbon = addIn.RequestService(typeof(Office.IRibbonExtensibility).GUID);
            IEntryPoint entry = addIn;
            // Called in VSTO's order: Initialize, InitializeDataBindings, then
            // FinishInitialization.
            entry.Initialize();
            entry.InitializeDataBindings();
            entry.FinishInitialization();
            // Requested only once initialization is finished.
            customUI = ribbon == null ? null : ((Office.IRibbonExtensibility)ribbon).GetCustomUI("Microsoft.Outlook.Explorer");
            if (!string.IsNullOrEmpty(customUI))
                Callback((string)XDocument.Parse(customUI).Root.Attribute("onLoad"), new RibbonUI());
            Console.WriteLine("Outlook " + version + " started with the add-in; the explorer shows Inbox.");

            string command;
            // Reads until end of input; only "quit" ends the loop early.
            while ((command = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + command);
                try
                {
                    if (!Run(command.Trim()))
                        break;
                }
                catch (Exception e)
                {
                    // Callbacks run through reflection, so their exceptions arrive wrapped in
                    // TargetInvocationException; the inner message is the add-in's own.
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            // Runs after quit and after end of input alike.
            entry.OnShutdown();
            Console.WriteLine("Outlook closed.");
            return 0;
        }

        /// <summary>A mailbox line's fields; an empty field is no value.</summary>
        static string[] Fields(string line) { return line.Split('|').Select(v => v.Length == 0 ? null : v).ToArray(); }

        /// <summary>
        /// The stub creates a folder the first time it is asked for, so every default folder
        /// exists.
        /// </summary>
        static Outlook.MAPIFolder Folder(Outlook.OlDefaultFolders folder) { return App.Session.GetDefaultFolder(folder); }

        /// <summary>
        /// Fields: contact|full name|email|address type|IM address, then any number of Name=value
        /// assignments.
        /// </summary>
        static Outlook.ContactItem Contact(string[] f)
        {
            var contact = new Outlook.ContactItem { Application = App, FullName = f[1], Email1Address = f[2], Email1AddressType = f[3], IMAddress = f[4] };
            // Fields from the sixth onward are assignments; an empty field, already turned into
            // null by Fields, is skipped.
            foreach (string property in f.Skip(5).Where(p => p != null))
                SetProperty(contact, property);
            // An Exchange contact keeps the entry id of its address entry, which the stand-in
            // directory knows by its X500 address.
            if (contact.Email1AddressType == "EX" && contact.Email1Address != null)
                contact.PropertyAccessor.Properties[EMAIL1_ORIGINAL_ENTRY_ID] = System.Text.Encoding.UTF8.GetBytes(contact.Email1Address);
            return contact;
        }

        /// <summary>
        /// Splits at the first '=', so "FullName=A=B" sets FullName to "A=B". The name must be a
        /// public field of ContactItem that takes a string: an unknown name makes GetField return
        /// null, and a missing '=' makes Substring throw.
        /// </summary>
        static void SetProperty(Outlook.ContactItem contact, string assignment)
        {
            int eq = assignment.IndexOf('=');
            typeof(Outlook.ContactItem).GetField(assignment.Substring(0, eq)).SetValue(contact, assignment.Substring(eq + 1));
        }

        static string Describe(object item)
        {
            if (item is Outlook.MailItem mail) return "mail from " + mail.SenderName + ": " + mail.Subject;
            // A contact without a full name is shown by its email address.
            if (item is Outlook.ContactItem contact) return "contact " + (contact.FullName ?? contact.Email1Address);
            return "note: " + ((Note)item).Subject;
        }

        /// <summary>
        /// Numbers are 1-based as "folder" lists them, so "2" gives index 1. A non-number or an
        /// out-of-range number throws, and the loop prints that error.
        /// </summary>
        static object Item(Outlook.MAPIFolder folder, string n) { return folder.Items[int.Parse(n) - 1]; }

        /// <summary>
        /// Returns false only for "quit". The first word picks the command and the rest is its
        /// argument.
        /// </summary>
        static bool Run(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            Outlook.Explorer explorer = App.ActiveExplorer();
            Outlook.MAPIFolder contacts = Folder(Outlook.OlDefaultFolders.olFolderContacts);
            switch (words[0])
            {
                case "folder":
                    // The selection is emptied before FolderSwitch fires, so a handler sees no
                    // items from the old folder.
                    explorer.CurrentFolder = Folder(FolderNames[rest]);
                    explorer.Selection = new Outlook.Selection();
                    explorer.FolderSwitch?.Invoke();
                    for (int i = 0; i < explorer.CurrentFolder.Items.Count; i++)
                        Console.WriteLine("  " + (i + 1) + ". " + Describe(explorer.CurrentFolder.Items[i]));
                    break;
                case "select":
                    explorer.Selection = new Outlook.Selection();
                    // The numbers, separated by single spaces, refer to the current folder. The
                    // selection is replaced, not extended, and only then is SelectionChange
                    // raised.
                    explorer.Selection.AddRange(rest.Split(' ').Select(n => Item(explorer.CurrentFolder, n)));
                    explorer.SelectionChange?.Invoke();
                    Console.WriteLine("  selected " + string.Join(", ", explorer.Selection.Select(Describe)));
                    break;
                case "menu":
                    // Anything other than several items, one contact or one mail (a note, or an
                    // empty selection) gives null and so "(no add-in items)".
                    if (outlook2007)
                        ShowCommandBar(explorer.Selection);
                    else
                        ShowContextMenu(explorer.Selection.Count > 1 ? "ContextMenuMultipleItems"
                            : explorer.Selection.FirstOrDefault() is Outlook.ContactItem ? "ContextMenuContactItem"
                            : explorer.Selection.FirstOrDefault() is Outlook.MailItem ? "ContextMenuMailItem" : null, explorer.Selection);
                    break;
                case "click":
                    Action click;
                    // Looked up by id or trimmed label, ignoring case, and only in the most
                    // recently shown menu. Disabled items were never registered.
                    if (!lastMenu.TryGetValue(rest, out click))
                        Console.WriteLine("  no such item in the last menu");
                    else
                        click();
                    break;
                case "text":
                    // "text 2 hello there" opens item 2 of the current folder in an Inspector
                    // whose Word selection text is "hello there", then shows the read-only mail
                    // text menu with that inspector as context.
                    string[] parts = rest.Split(new[] { ' ' }, 2);
                    var document = new Microsoft.Office.Interop.Word.Document();
                    document.Application.Selection.Text = parts.Length > 1 ? parts[1] : "";
                    var inspector = new Outlook.Inspector { CurrentItem = Item(explorer.CurrentFolder, parts[0]), WordEditor = document };
                    ShowContextMenu("ContextMenuReadOnlyMailText", inspector);
                    break;
                case "add":
                    // The "contact|" prefix is optional. ItemAdd is raised after the contact is
                    // already in the folder.
                    var added = Contact(Fields(rest.StartsWith("contact|") ? rest : "contact|" + rest));
                    contacts.Items.Add(added);
                    contacts.Items.ItemAdd?.Invoke(added);
                    break;
                case "change":
                    // "change 1 FullName=X" assigns to contact 1. Without an assignment, change[1]
                    // is out of range and the command fails.
                    string[] change = rest.Split(new[] { ' ' }, 2);
                    var changed = (Outlook.ContactItem)Item(contacts, change[0]);
                    SetProperty(changed, change[1]);
                    contacts.Items.ItemChange?.Invoke(changed);
                    break;
                case "delete":
                    object moved = Item(contacts, rest);
                    Outlook.MAPIFolder deleted = Folder(Outlook.OlDefaultFolders.olFolderDeletedItems);
                    bool cancel = false;
                    // A handler may set cancel. Only if none does is the item moved to Deleted
                    // Items, and ItemRemove is raised after the removal.
                    contacts.BeforeItemMove?.Invoke(moved, deleted, ref cancel);
                    if (!cancel)
                    {
                        contacts.Items.Remove(moved);
                        deleted.Items.Add(moved);
                        contacts.Items.ItemRemove?.Invoke();
                    }
                    break;
                case "wait":
                    // Seconds, with '.' as the decimal point in any culture: "wait 0.5" sleeps 500
                    // ms.
                    Thread.Sleep((int)(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("  commands: folder, select, menu, click, text, add, change, delete, wait, quit");
                    break;
            }
            return true;
        }

        static object Callback(string name, object argument)
        {
            // Finds a public method of that name on the ribbon object and calls it with one
            // argument. An overloaded name throws AmbiguousMatchException.
            return ribbon.GetType().GetMethod(name).Invoke(ribbon, new[] { argument });
        }

        /// <summary>Walks the add-in's controls in one of Office's context menus, as Office does.</summary>
        static void ShowContextMenu(string idMso, object context)
        {
            // Cleared even when nothing is shown, so an earlier menu's items can no longer be
            // clicked.
            lastMenu.Clear();
            // contextMenu elements are looked for only in this 2009/07 namespace; under any other
            // namespace none are found.
            XNamespace ui = "http://schemas.microsoft.com/office/2009/07/customui";
            XElement menu = string.IsNullOrEmpty(customUI) || idMso == null ? null
                : XDocument.Parse(customUI).Descendants(ui + "contextMenu").FirstOrDefault(m => (string)m.Attribute("idMso") == idMso);
            if (menu == null || !ShowControls(menu.Elements(), context, "  "))
                Console.WriteLine("  (no add-in items)");
        }

        static bool ShowControls(IEnumerable<XElement> controls, object context, string indent)
        {
            // True only if a control at this level was shown; what the nested calls return is
            // ignored.
            bool shown = false;
            foreach (XElement element in controls)
            {
                var control = new RibbonControl { Id = (string)element.Attribute("id"), Tag = (string)element.Attribute("tag"), Context = context };
                // Gives null when the attribute is missing, without calling anything.
                Func<string, object> ask = attribute => element.Attribute(attribute) == null ? null : Callback((string)element.Attribute(attribute), control);
                // A hidden control is skipped before any other callback is made for it.
                if (element.Attribute("getVisible") != null && !(bool)ask("getVisible"))
                    continue;
                bool enabled = element.Attribute("getEnabled") == null || (bool)ask("getEnabled");
                // getLabel wins over a static label. With neither, label is null and Trim throws.
                string label = (string)(ask("getLabel") ?? (string)element.Attribute("label"));
                // Called only because Office calls it too; the image is discarded.
                ask("getImage");
                shown = true;
                Console.WriteLine(indent + control.Id + "  \"" + label.Trim() + "\"" + (enabled ? "" : "  (disabled)"));
                if (element.Attribute("onAction") != null && enabled)
                    lastMenu[control.Id] = lastMenu[label.Trim()] = () => Callback((string)element.Attribute("onAction"), control);
                if (element.Name.LocalName == "dynamicMenu" && enabled)
                    ShowControls(XElement.Parse((string)ask("getContent")).Elements(), context, indent + "  ");
                else if (element.Name.LocalName == "menu" && enabled)
                    ShowControls(element.Elements(), context, indent + "  ");
            }
            return shown;
        }

        /// <summary>Outlook 2007: raises ItemContextMenuDisplay on a fresh command bar and shows what the add-in put on it.</summary>
        static void ShowCommandBar(Outlook.Selection selection)
        {
            // A fresh bar each time, so only controls the add-in's ItemContextMenuDisplay handler
            // adds now are shown.
            lastMenu.Clear();
            var bar = new Office.CommandBar();
            App.ItemContextMenuDisplay?.Invoke(bar, selection);
            if (bar.Controls.Count == 0)
                Console.WriteLine("  (no add-in items)");
            // Also runs on an empty bar, where it prints nothing.
            ShowCommandBarControls(bar.Controls, "  ");
        }

        static void ShowCommandBarControls(Office.CommandBarControls controls, string indent)
        {
            foreach (Office.CommandBarControl control in controls)
            {
                // A tag is shown only when not empty; the stub's default tag is "".
                Console.WriteLine(indent + "\"" + control.Caption + "\"" + (control.Tag.Length > 0 ? "  tag " + control.Tag : "") + (control.Enabled ? "" : "  (disabled)"));
                var button = control as Office.CommandBarButton;
                if (button != null && control.Enabled)
                    lastMenu[control.Tag.Length > 0 ? control.Tag : control.Caption] = () => { bool cancel = false; button.Click?.Invoke(button, ref cancel); };
                var popup = control as Office.CommandBarPopup;
                if (popup != null && popup.Enabled)
                    ShowCommandBarControls(popup.Controls, indent + "  ");
            }
        }
    }
}

// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): Outlook itself can't be
// had here. Plain classes with settable state, called members only; the host fills the folders
// and the Exchange directory and fires the events (the delegate fields below).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();
    public delegate void MAPIFolderEvents_12_BeforeItemMoveEventHandler(object Item, MAPIFolder MoveTo, ref bool Cancel);
    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(Microsoft.Office.Core.CommandBar CommandBar, Selection Selection);

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6,
        olFolderContacts = 10, olFolderJournal = 11, olFolderDrafts = 16, olFolderJunk = 23
    }

    public class Application
    {
        public Explorer Explorer;
        public NameSpace Session;
        public ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;

        public Application()
        {
            Session = new NameSpace();
            Explorer = new Explorer { Session = Session, CurrentFolder = Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox) };
        }

        /// <summary>
        /// Always returns the one explorer made by the constructor, whereas Outlook returns null
        /// when no explorer is open.
        /// </summary>
        public Explorer ActiveExplorer() { return Explorer; }
        /// <summary>
        /// Type is ignored here, whereas Outlook accepts only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string Type) { return Session; }
    }

    public class NameSpace
    {
        public readonly Dictionary<OlDefaultFolders, MAPIFolder> Folders = new Dictionary<OlDefaultFolders, MAPIFolder>();
        /// <summary>The Exchange directory: X500 address to primary SMTP address.</summary>
        public readonly Dictionary<string, string> ExchangeDirectory = new Dictionary<string, string>();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            MAPIFolder folder;
            if (!Folders.TryGetValue(FolderType, out folder))
                Folders[FolderType] = folder = new MAPIFolder { EntryID = FolderType.ToString(), Name = FolderType.ToString() };
            return folder;
        }

        public Recipient CreateRecipient(string RecipientName) { return new Recipient(this, RecipientName); }

        /// <summary>An address entry's id here is the hex of its X500 address (see PropertyAccessor.BinaryToString).</summary>
        public Recipient GetRecipientFromID(string EntryID)
        {
            string x500 = ExchangeDirectory.Keys.FirstOrDefault(k => PropertyAccessor.ToHex(System.Text.Encoding.UTF8.GetBytes(k)) == EntryID);
            return x500 == null ? null : new Recipient(this, x500);
        }
    }

    public class Recipient
    {
        private readonly NameSpace session;
        public string Name;
        public Recipient(NameSpace session, string name) { this.session = session; Name = name; }
        /// <summary>
        /// Only an exact key of ExchangeDirectory resolves here, whereas Outlook resolves names
        /// against its address books.
        /// </summary>
        public bool Resolve() { return session.ExchangeDirectory.ContainsKey(Name); }
        public AddressEntry AddressEntry { get { return new AddressEntry { Recipient = this, Session = session }; } }
    }

    public class AddressEntry
    {
        public Recipient Recipient;
        public NameSpace Session;

        public ExchangeUser GetExchangeUser()
        {
            string smtp;
            return Session.ExchangeDirectory.TryGetValue(Recipient.Name, out smtp) ? new ExchangeUser { PrimarySmtpAddress = smtp } : null;
        }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress;
    }

    public class Explorer
    {
        public NameSpace Session;
        public MAPIFolder CurrentFolder;
        public Selection Selection = new Selection();
        public object Panes = new object();
        public ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
    }

    public class Inspector
    {
        public object CurrentItem;
        public object WordEditor;
    }

    public class Selection : List<object>
    {
    }

    public class MAPIFolder
    {
        public string EntryID;
        public string Name;
        public string DefaultMessageClass = "IPM.Note";
        public Items Items = new Items();
        public MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove;
    }

    public class Items : List<object>
    {
        public ItemsEvents_ItemAddEventHandler ItemAdd;
        public ItemsEvents_ItemChangeEventHandler ItemChange;
        public ItemsEvents_ItemRemoveEventHandler ItemRemove;
    }

    public class MailItem
    {
        public string SenderName, SenderEmailAddress, SenderEmailType, Subject, Body;
    }

    public class ContactItem
    {
        public Application Application;
        public PropertyAccessor PropertyAccessor = new PropertyAccessor();
        public string FullName, Email1Address, Email1AddressType, IMAddress;
        public string PrimaryTelephoneNumber, BusinessTelephoneNumber, Business2TelephoneNumber, CompanyMainTelephoneNumber,
            OtherTelephoneNumber, MobileTelephoneNumber, HomeTelephoneNumber, Home2TelephoneNumber,
            AssistantTelephoneNumber, CallbackTelephoneNumber, CarTelephoneNumber;
    }

    public class PropertyAccessor
    {
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            object value;
            if (!Properties.TryGetValue(SchemaName, out value))
                throw new ArgumentException("Property not found: " + SchemaName);
            return value;
        }

        public string BinaryToString(object Value) { return ToHex((byte[])Value); }

        internal static string ToHex(byte[] bytes) { return BitConverter.ToString(bytes).Replace("-", ""); }
    }
}

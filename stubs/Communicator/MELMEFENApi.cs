// Stand-in for the communicator client's API object (MELMEFENApi). The real client can't be had
// here: Init() reads the client's state from the file named by the environment variable
// MELMEFEN_CLIENT (lines "connected", "session|<code>", "contact|<address>|<id>|<code>"); with
// no file the client is not running. Every request prints "client: <Method>(<argument>)".
using System;
using System.Collections.Generic;
using System.IO;

namespace CommunicatorApi
{
    public class MELMEFENApi
    {
        private bool running, connected;
        private int sessionCode;
        private readonly Dictionary<string, int[]> contacts = new Dictionary<string, int[]>();

        public void Init()
        {
            string file = Environment.GetEnvironmentVariable("MELMEFEN_CLIENT");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            running = true;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Trim().Split('|');
                if (f[0] == "connected")
                    connected = true;
                else if (f[0] == "session" && f.Length > 1)
                    int.TryParse(f[1], out sessionCode);
                else if (f[0] == "contact" && f.Length > 3)
                    contacts[f[1]] = new[] { ParseOrZero(f[2]), ParseOrZero(f[3]) };
            }
        }

        public void Release()
        {
            running = connected = false;
            sessionCode = 0;
            contacts.Clear();
        }

        public bool communicatorRunningStatus() { return running; }
        public bool isConnectedWithMessenger() { return running && connected; }
        public int getSessionCapabilities() { return sessionCode; }
        public int GetCommunicationCapabilities(string contact) { return Lookup(contact, 1); }
        public int GetID(string contact) { return Lookup(contact, 0); }

        public void LogMsg(string msg) { Request("LogMsg", msg); }
        public void ShowClientWindow() { Request("ShowClientWindow", ""); }
        public void CommIM_ID(string contacts) { Request("CommIM_ID", contacts); }
        public void CommVideoCall_ID(string contacts) { Request("CommVideoCall_ID", contacts); }
        public void CommVoIPCall_ID(string contacts) { Request("CommVoIPCall_ID", contacts); }
        public void CommXsiCall_ID(string contacts) { Request("CommXsiCall_ID", contacts); }
        public void CommWebCollab_ID(string contacts) { Request("CommWebCollab_ID", contacts); }
        public void CommVideoCall(string contacts) { Request("CommVideoCall", contacts); }
        public void CommVoIPCall(string contacts) { Request("CommVoIPCall", contacts); }
        public void CommXsiCall(string contacts) { Request("CommXsiCall", contacts); }
        public void CommWebCollab(string contacts) { Request("CommWebCollab", contacts); }

        private int Lookup(string contact, int field)
        {
            int[] entry;
            return contact != null && contacts.TryGetValue(contact, out entry) ? entry[field] : 0;
        }

        private static int ParseOrZero(string s)
        {
            int v;
            return int.TryParse(s, out v) ? v : 0;
        }

        private static void Request(string method, string argument)
        {
            Console.Out.WriteLine("client: " + method + "(" + argument + ")");
        }
    }
}

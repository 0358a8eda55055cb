/*
 * Wraps a MELMEFENApi instance so callers can use it before Init or after Release. While oApi is
 * null, each forwarding method does nothing or returns false or 0. Init creates and initialises
 * the instance once, and further calls leave it as is until Release. Release releases it and
 * clears the reference, so the next Init starts a new instance. Some methods forward under another
 * name, such as CommIM to CommIM_ID and CommShare to CommWebCollab.
 * DecodeCommunicationCapabilitiesCode turns a capability bit mask into readable tags.
 */
namespace CommunicatorApi
{
    /// <summary>
    /// 客户端接口封装
    /// </summary>
    public class BTBCAPI
    {
        /// <summary>
        /// Null before Init and after Release; the forwarding methods test it before use.
        /// </summary>
        private MELMEFENApi oApi;
        public BTBCAPI()
        {
            oApi = null;
        }
        public void Init()
        {
            if(oApi == null)
            {
                oApi = new MELMEFENApi();
                if (oApi != null)
                    oApi.Init();
            }
        }
        public void Release()
        {
            if (oApi != null)
                oApi.Release();
            // Cleared even when already null, so Release can be called repeatedly.
            oApi = null;
        }
        public void LogMsg(string logmsg)
        {
            if (oApi != null)
            {
                oApi.LogMsg(logmsg);
            }
        }
        public void showClientWindow()
        {
            if (oApi != null)
            {
                oApi.ShowClientWindow();
            }
        }
        public int showClientWindow(int iCommandChannel)
        {
            return 0;
        }
        public bool communicatorRunningStatus()
        {
            if (oApi != null)
                return oApi.communicatorRunningStatus();
            else
                return false;
        }
        public bool isConnectedWithMessenger()
        {
            if (oApi != null)
                return oApi.isConnectedWithMessenger();
            else
                return false;
        }
        /// <summary>
        /// IM always goes through the ID-based call, whatever form strContacts has.
        /// </summary>
        public void CommIM(string strContacts) 
        {
            if (oApi != null)
            {
                oApi.CommIM_ID(strContacts);
            }
        }

        public void CommVideoCall_ID(string strContacts)
        {

            if (oApi != null)
            {
                oApi.CommVideoCall_ID(strContacts);
            }
        }

        public void CommVoIPCall_ID(string strContacts)
        {

            if (oApi != null)
            {
                oApi.CommVoIPCall_ID(strContacts);
            }
        }

        public void CommXsiCall_ID(string strContacts)
        {
            if (oApi != null)
            {
                oApi.CommXsiCall_ID(strContacts);
            }
        }

        /// <summary>
        /// Share maps to the API's web-collaboration calls, here the ID form and in CommShare the
        /// plain form.
        /// </summary>
        public void CommShare_ID(string strContacts) 
        {
            if (oApi != null)
            {
                oApi.CommWebCollab_ID(strContacts);
            }
        }

        public void CommVideoCall(string strContacts)
        {

            if (oApi != null)
            {
                oApi.CommVideoCall(strContacts);
            }
        }

        public void CommVoIPCall(string strContacts)
        {

            if (oApi != null)
            {
                oApi.CommVoIPCall(strContacts);
            }
        }

        public void CommXsiCall(string strContacts)
        {
            if (oApi != null)
            {
                oApi.CommXsiCall(strContacts);
            }
        }

        public void CommShare(string strContacts)
        {
            if (oApi != null)
            {
                oApi.CommWebCollab(strContacts);
            }
        }


        public int getSessionCapabilities()
        {
            if (oApi != null)
                return oApi.getSessionCapabilities();
            else
                return 0;
        }

        /// <summary>
        /// Returns 0 without an API, which DecodeCommunicationCapabilitiesCode turns into an empty
        /// string.
        /// </summary>
        public int GetCommunicationCapabilities(string strContact)
        {
            if (oApi != null)
                return oApi.GetCommunicationCapabilities(strContact);
            else
                return 0;
        }
        bool IsBitSet(int b, int v)
        {
            return (b & v) != 0;
        }
        /// <summary>
        /// Appends one tag per set bit, lowest bit first. 13 (1+4+8) gives
        /// "[chat][voice_call][video_call]" and 0 gives an empty string. Bits above 128 add
        /// nothing.
        /// </summary>
        public string DecodeCommunicationCapabilitiesCode(int iCode)
        {
            string capabilities = "";

            if (IsBitSet(iCode, 1))
                capabilities += "[chat]";
            if (IsBitSet(iCode, 2))
                capabilities += "[file_transfer]";
            if (IsBitSet(iCode, 4))
                capabilities += "[voice_call]";
            if (IsBitSet(iCode, 8))
                capabilities += "[video_call]";
            if (IsBitSet(iCode, 16))
                capabilities += "[sms]";
            if (IsBitSet(iCode, 32))
                capabilities += "[share]";
            if (IsBitSet(iCode, 64))
                capabilities += "[group_chat]";
            if (IsBitSet(iCode, 128))
                capabilities += "[cap_contacts]";

            return capabilities;
        }
        /// <summary>
        /// Returns 0 when no API instance exists.
        /// </summary>
        public int GetID(string strContact)
        {
            if (oApi != null)
                return oApi.GetID(strContact);
            else
                return 0;
        }
    }
}

/*
 * Checks BTBCAPI against the communicator stub. Each request must print the stub's line under the
 * client's API name, the capability code must decode to bracketed names in ascending bit order,
 * and with no client file every query must answer false or 0. The first test points the stub at
 * the fixture's client file before Init. The third clears the file setting so Init returns at
 * once.
 */
using System;
using CommunicatorApi;
using Xunit;

namespace AlriLin.Tests
{
    public class BtbcApiTests
    {
        [Fact]
        public void EachCallReachesTheClientUnderItsApiName()
        {
            OutlookFixture.UseClient(OutlookFixture.Client);
            var api = new BTBCAPI();
            api.Init();
            string output = OutlookFixture.Capture(() =>
            {
                api.LogMsg("m"); api.showClientWindow();
                // CommIM, CommShare_ID and CommShare are expected to reach the stub as CommIM_ID,
                // CommWebCollab_ID and CommWebCollab.
                api.CommIM("1"); api.CommVideoCall_ID("2"); api.CommVoIPCall_ID("3"); api.CommXsiCall_ID("4"); api.CommShare_ID("5");
                api.CommVideoCall("6"); api.CommVoIPCall("7"); api.CommXsiCall("8"); api.CommShare("9");
            });
            Assert.Equal(new[] { "client: LogMsg(m)", "client: ShowClientWindow()", "client: CommIM_ID(1)", "client: CommVideoCall_ID(2)",
                "client: CommVoIPCall_ID(3)", "client: CommXsiCall_ID(4)", "client: CommWebCollab_ID(5)", "client: CommVideoCall(6)",
                "client: CommVoIPCall(7)", "client: CommXsiCall(8)", "client: CommWebCollab(9)" },
                output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            Assert.True(api.communicatorRunningStatus() && api.isConnectedWithMessenger());
            // These values pass only if the fixture's client file has a session line with code 61
            // and a contact line for this address with id 7 in its third field and code 61 in its
            // fourth.
            Assert.Equal(61, api.getSessionCapabilities());
            Assert.Equal(61, api.GetCommunicationCapabilities("ann@example.com"));
            Assert.Equal(7, api.GetID("ann@example.com"));
        }

        [Fact]
        public void DecodesCapabilityBitsInAscendingOrder()
        {
            var api = new BTBCAPI();
            // 13 = 1 + 4 + 8, setting bits 0, 2 and 3, which give three names; file_transfer is
            // therefore bit 1.
            Assert.Equal("[chat][voice_call][video_call]", api.DecodeCommunicationCapabilitiesCode(13));
            Assert.Equal("", api.DecodeCommunicationCapabilitiesCode(0));
            Assert.Equal("[chat][file_transfer][voice_call][video_call][sms][share][group_chat][cap_contacts]", api.DecodeCommunicationCapabilitiesCode(255 + 256));
        }

        [Fact]
        public void WithoutARunningClientEveryQueryAnswersNothingAndReleaseSilencesRequests()
        {
            // Environment variables are process-wide, so any later Init in the process also finds
            // no client until it is set again.
            Environment.SetEnvironmentVariable("MELMEFEN_CLIENT", null);
            var api = new BTBCAPI();
            Assert.False(api.communicatorRunningStatus());
            api.Init();
            Assert.False(api.communicatorRunningStatus() || api.isConnectedWithMessenger());
            Assert.Equal(0, api.getSessionCapabilities() + api.GetCommunicationCapabilities("ann@example.com") + api.GetID("ann@example.com"));
            api.Release();
            // The stub prints every request it receives, so empty output means BTBCAPI itself
            // sends nothing after Release.
            Assert.Equal("", OutlookFixture.Capture(() => api.CommVoIPCall("7")));
        }
    }
}

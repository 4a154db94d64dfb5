/*
 * Checks that calls made through the remoting client reach event subscribers in another app domain
 * and return their answers, and that a reset channel can be registered again on the same port.
 * RemotingHost lives in the second domain and owns that domain's copy of the static events and
 * server channels. The fixture constructor subscribes the handlers and registers the servers
 * there, then resets and registers the client channels in the test domain. Dispose tears
 * everything down in reverse order, ending by unloading the domain.
 */
using System;
using System.Collections.Generic;
using Fenriro.Common;
using Fenriro.Remoting;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// The host side, run in a second app domain, which has static events of its own.
    /// </summary>
    public class RemotingHost : MarshalByRefObject
    {
        public void Register(int port, int portSrv)
        {
            RemotingServer.RegisterRemotingObjects(port, true, 10000, Guid.NewGuid().ToString());
            RemotingServerSRV.RegisterRemotingObjects(portSrv, true, 20000, Guid.NewGuid().ToString());
        }

        public void Subscribe()
        {
            // The answer key joins the module name with the first include path, for example "Docs"
            // + @"C:\Docs". The value is the handling domain's Id, which shows which domain
            // answered.
            RemotingObjectProvider.PushXMLMasterEvent += m => new SortedList<string, int> { { m.ModuleList[0].ModuleName + m.ModuleList[0].IncludeList[0].Path, AppDomain.CurrentDomain.Id } };
            // KILL maps to SUCCESS and every other action to FAILURE, so the tests can tell from
            // the return value which action arrived.
            RemotingObjectProvider.PushActionEvent += (a, p) => a == Definitions.RemotingAction.KILL ? Definitions.ReturnResult.SUCCESS : Definitions.ReturnResult.FAILURE;
            // Echoes the first parameter together with this domain's friendly name, the name
            // passed to CreateDomain.
            RemotingObjectProviderSRV.PushActionEvent += (a, p) => new List<string> { (string)p[0], AppDomain.CurrentDomain.FriendlyName };
        }

        public void Reset()
        {
            RemotingServer.ResetChannel();
            RemotingServerSRV.ResetChannel();
        }
    }

    [Collection("Remoting")]
    public class RemotingTests : IDisposable
    {
        /// <summary>
        /// The new domain reuses the current setup information, so it can load the test assembly
        /// and its dependencies.
        /// </summary>
        private readonly AppDomain domain = AppDomain.CreateDomain("RemotingHost", null, AppDomain.CurrentDomain.SetupInformation);
        private readonly RemotingHost host;
        private readonly int port = XMLRemotingPortFile.SinglePort();
        private readonly int portSrv = XMLRemotingPortFile.SinglePort();

        public RemotingTests()
        {
            host = (RemotingHost)domain.CreateInstanceAndUnwrap(typeof(RemotingHost).Assembly.FullName, typeof(RemotingHost).FullName);
            // Handlers are attached before the servers are registered, so no call can arrive
            // before there is a subscriber.
            host.Subscribe();
            host.Register(port, portSrv);
            // The client channel is reset before registering, since a channel left over in this
            // domain from an earlier test class would otherwise clash.
            RemotingClient.ResetChannel();
            RemotingClient.RegisterRemoting(Guid.NewGuid().ToString());
            RemotingClientSRV.ResetChannel();
            RemotingClientSRV.RegisterRemoting(Guid.NewGuid().ToString());
        }

        public void Dispose()
        {
            host.Reset();
            RemotingClient.ResetChannel();
            RemotingClientSRV.ResetChannel();
            // The domain is unloaded last, after both sides have released their channels and
            // ports.
            AppDomain.Unload(domain);
        }

        private SortedList<string, int> PushMaster()
        {
            XMLMaster master = new XMLMaster();
            XMLModule module = new XMLModule { ModuleName = "Docs" };
            module.IncludeList.Add(new XMLInclude { Path = @"C:\Docs" });
            master.ModuleList.Add(module);
            return RemotingClient.GetRemotingObjectProvider(port.ToString()).PushXMLMaster(master);
        }

        [Fact]
        public void CallsReachTheOtherSidesSubscribersAndReturnTheirAnswers()
        {
            SortedList<string, int> answer = PushMaster();
            // Because the answer carries the host domain's Id, the call must have crossed into the
            // other domain.
            Assert.Equal(domain.Id, answer[@"DocsC:\Docs"]);
            Assert.NotEqual(AppDomain.CurrentDomain.Id, domain.Id);

            RemotingObjectProvider prov = RemotingClient.GetRemotingObjectProvider(port.ToString());
            Assert.Equal(Definitions.ReturnResult.SUCCESS, prov.PushAction(Definitions.RemotingAction.KILL, null));
            Assert.Equal(Definitions.ReturnResult.FAILURE, prov.PushAction(Definitions.RemotingAction.POLL, null));

            object result = RemotingClientSRV.GetRemotingObjectProvider(portSrv.ToString()).PushAction(Definitions.RemotingAction.QUERY_VSS, new object[] { "job" });
            Assert.Equal(new List<string> { "job", "RemotingHost" }, (List<string>)result);
        }

        [Fact]
        public void ChannelResetLetsTheSamePortBeRegisteredAgain()
        {
            PushMaster();
            host.Reset();
            // With the server channel reset, the same call is expected to fail rather than reach
            // the host's subscriber.
            Assert.ThrowsAny<Exception>(() => PushMaster());
            // The same port numbers are reused to show that the reset released them.
            host.Register(port, portSrv);

            Assert.Equal(domain.Id, PushMaster()[@"DocsC:\Docs"]);
        }
    }
}

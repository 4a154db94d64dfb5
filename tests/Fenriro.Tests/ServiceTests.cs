/*
 * Starts the service inside a second app domain, with its data folder in a unique temp folder, and
 * drives it over the SRV remoting client. The fixture creates the folder, starts the service
 * through ServiceHost, and reads the port the service wrote so it can connect. The tests start
 * shadow copies for named profiles and poll their state until it settles. One test uses an
 * existing folder and the other a missing one. Dispose stops the service, resets the channels and
 * unloads the domain before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Fenriro.Common;
using Fenriro.Remoting;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// Runs the service in a second app domain, as mono-service would in its own process, with its
    /// folder in a temp folder: CommonApplicationData is fixed (/usr/share on Mono), so SERVICE_DIR
    /// climbs from there.
    /// </summary>
    public class ServiceHost : MarshalByRefObject
    {
        private TorviNix.Service.Service service;

        public void Start(string dir)
        {
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Turns the absolute temp folder into a path relative to the common data folder. Each
            // segment of that folder becomes "..\": "/usr/share" gives @"..\..\", and then the
            // temp folder is appended with its leading slash removed.
            ProductBrandManager.SERVICE_DIR = string.Concat(common.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(s => @"..\")) + dir.TrimStart('/');
            service = new TorviNix.Service.Service();
            // OnStart receives an empty argument array, the form the reflective Call passes
            // through to the non-public method.
            Call("OnStart", new object[] { new string[0] });
        }

        public int ServicePort()
        {
            XMLRemotingPort ports = new XMLRemotingPort();
            // Reads the port file the service wrote during start; Port1 is the port the client
            // connects to.
            XMLRemotingPortFile.GetDocumentForService(ref ports);
            return ports.Port1;
        }

        public void Stop()
        {
            Call("OnStop", null);
            RemotingServerSRV.ResetChannel();
            RemotingClientSRV.ResetChannel();
        }

        private void Call(string name, object[] args)
        {
            // OnStart and OnStop are non-public instance methods, so reflection is the only way to
            // call them here. The method invoked always runs against the instance created in
            // Start.
            typeof(TorviNix.Service.Service).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }
    }

    /// <summary>
    /// Shares the "Remoting" collection with RemotingTests, so the two never register channels at
    /// the same time.
    /// </summary>
    [Collection("Remoting")]
    public class ServiceTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenriro-service-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain domain = AppDomain.CreateDomain("ServiceHost", null, AppDomain.CurrentDomain.SetupInformation);
        private readonly ServiceHost host;
        private readonly RemotingObjectProviderSRV service;

        public ServiceTests()
        {
            Directory.CreateDirectory(dir);
            host = (ServiceHost)domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
            host.Start(dir);
            RemotingClientSRV.ResetChannel();
            RemotingClientSRV.RegisterRemoting(Guid.NewGuid().ToString());
            service = RemotingClientSRV.GetRemotingObjectProvider(host.ServicePort().ToString());
        }

        public void Dispose()
        {
            host.Stop();
            RemotingClientSRV.ResetChannel();
            AppDomain.Unload(domain);
            Directory.Delete(dir, true);
        }

        private object Push(Definitions.RemotingAction action, params object[] parameters)
        {
            return service.PushAction(action, parameters);
        }

        private Definitions.ServiceState StateOnceDone(string profile)
        {
            Definitions.ServiceState state = Definitions.ServiceState.PENDING;
            // Polls at most 40 times, 500 ms apart, which is about 20 seconds. It stops as soon as
            // the state is neither PENDING nor VSS_BUSY. On timeout it returns the last state
            // seen, which fails the caller's assertion.
            for (int i = 0; i < 40 && (state == Definitions.ServiceState.PENDING || state == Definitions.ServiceState.VSS_BUSY); i++)
            {
                Thread.Sleep(500);
                state = (Definitions.ServiceState)Push(Definitions.RemotingAction.QUERY_VSS, profile);
            }
            return state;
        }

        [Fact]
        public void ShadowCopyOfAFolderIsReadyWithItsPathAfterPing()
        {
            // The service is expected to have written its port file under the redirected folder,
            // which shows that the SERVICE_DIR redirection took effect.
            Assert.True(File.Exists(Path.Combine(dir, "RemotingPortSrv.xml")));
            Assert.Equal(207, (int)service.PushAction(Definitions.RemotingAction.POLL, null));

            string folder = Directory.CreateDirectory(Path.Combine(dir, "Docs")).FullName;
            Assert.Equal(Definitions.ServiceResult.SUCCESS, Push(Definitions.RemotingAction.START_VSS, "user42", folder, "", "", Path.Combine(dir, "VssLog.dat")));
            Assert.Equal(Definitions.ServiceState.VSS_ACTIVE, StateOnceDone("user42"));

            List<string> paths = (List<string>)Push(Definitions.RemotingAction.GET_DETAILS, "user42");
            // The details hold the source folder followed by the same path with a trailing
            // backslash, and that second path must exist.
            Assert.Equal(new List<string> { folder, folder + @"\" }, paths);
            Assert.True(Directory.Exists(paths[1]));
            // Starting the same profile again while its copy is active is refused with
            // ALREADY_ACTIVE.
            Assert.Equal(Definitions.ServiceResult.ALREADY_ACTIVE, Push(Definitions.RemotingAction.START_VSS, "user42", folder, "", "", ""));
            Assert.Equal(Definitions.ServiceResult.SUCCESS, Push(Definitions.RemotingAction.STOP_VSS, "user42"));
        }

        [Fact]
        public void FolderThisMachineLacksFailsWithItsErrorAndNoPaths()
        {
            // START_VSS is accepted even for a folder that was never created; the failure shows up
            // only in the later state.
            Assert.Equal(Definitions.ServiceResult.SUCCESS, Push(Definitions.RemotingAction.START_VSS, "user7", Path.Combine(dir, "none"), "", "", ""));

            Assert.Equal(Definitions.ServiceState.FAILED, StateOnceDone("user7"));
            Assert.NotEqual(0, (int)Push(Definitions.RemotingAction.QUERY_ERROR, "user7"));
            // A failed profile must report a nonzero error code and no paths.
            Assert.Empty((List<string>)Push(Definitions.RemotingAction.GET_DETAILS, "user7"));
        }
    }
}

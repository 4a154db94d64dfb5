using System;
using System.IO;
using System.Threading;
using Fenriro.Common;
using Fenriro.Remoting;
using Fenriro.SystemController;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// Starts the system controller once, as the manager does, with the real engine exe that the
    /// build puts beside the test host, in the tests' temporary master folder. Dispose stops the
    /// engine as the manager does on exit.
    /// </summary>
    public class SystemControllerFixture : IDisposable
    {
        public readonly Definitions.ReturnResult Result;
        public readonly MessageEventArgs Message;

        public SystemControllerFixture()
        {
            Result = SystemController.SystemController.Instance.SystemControllerInitialise(true, "test", out Message);
        }

        public void Dispose()
        {
            SystemController.SystemController.Instance.SystemControllerDiscard(false);
        }
    }

    [Collection("Master path")]
    public class SystemControllerTests : IClassFixture<SystemControllerFixture>
    {
        private readonly SystemControllerFixture fixture;

        public SystemControllerTests(SystemControllerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void InitialiseStartsTheEngineWhichTakesThePortFileAndAnswers()
        {
            Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
            // The engine deletes the port file once it listens on the ports written there.
            XMLRemotingPort ports = new XMLRemotingPort();
            Assert.Equal(Definitions.ReturnResult.FAILURE, XMLRemotingPortFile.GetDocument(ref ports));
        }

        [Fact]
        public void PushedCheckingStatusRaisesChangeCheckStarted()
        {
            string started = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            SystemController.SystemController.Instance.ChangeCheckStarted += delegate(object sender, string ModuleName)
            {
                started = ModuleName;
                raised.Set();
            };
            XMLStatusModule module = new XMLStatusModule();
            module.ModuleName = "Documents";
            module.Status = Definitions.Status.Checking;
            XMLStatus status = new XMLStatus();
            status.ProcessID = SystemController.SystemController.Instance.GetProcessID();
            status.StatusList.Add(module);
            // As a push from the engine arrives: through the provider the controller listens on.
            new RemotingObjectProvider().PushXMLStatus(status);

            Assert.True(raised.WaitOne(5000));
            Assert.Equal("Documents", started);
        }
    }
}

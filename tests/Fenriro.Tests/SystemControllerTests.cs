using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Threading;
using Fenriro.Common;
using Fenriro.Remoting;
using Fenriro.SystemController;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// Starts the system controller once, as the manager does, with a stand-in engine exe built
    /// here: it records its arguments and exits after a few seconds without answering, as an
    /// engine that fails to start would. The master folder is a fresh temporary one.
    /// </summary>
    public class SystemControllerFixture : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "fenriro-sc-" + Guid.NewGuid().ToString("N"));
        private readonly string engine;
        public readonly string EngineRecord = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engine-started.txt");
        public readonly Definitions.ReturnResult Result;
        public readonly MessageEventArgs Message;

        public SystemControllerFixture()
        {
            // Mono takes LocalApplicationData, the master folder's root, from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            File.Delete(EngineRecord);
            CompilerParameters options = new CompilerParameters();
            options.GenerateExecutable = true;
            engine = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProductBrandManager.EngineExecutableName + ".exe");
            options.OutputAssembly = engine;
            CompilerResults built = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class Engine { static void Main(string[] a) { System.IO.File.WriteAllText(\"engine-started.txt\", string.Join(\" \", a)); System.Threading.Thread.Sleep(3000); } }");
            Assert.Empty(built.Errors);
            Result = SystemController.SystemController.Instance.SystemControllerInitialise(true, "test", out Message);
        }

        public void Dispose()
        {
            File.Delete(engine);
            File.Delete(EngineRecord);
            Directory.Delete(home, true);
        }
    }

    public class SystemControllerTests : IClassFixture<SystemControllerFixture>
    {
        private readonly SystemControllerFixture fixture;

        public SystemControllerTests(SystemControllerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void InitialiseWritesThePortFileAndStartsTheEngine()
        {
            XMLRemotingPort ports;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, XMLRemotingPortFile.GetDocument(out ports));
            Assert.True(ports.Port1 > 0 && ports.Port2 > 0 && ports.Port1 != ports.Port2);
            Assert.Equal("OOPSSC", File.ReadAllText(fixture.EngineRecord));
            // The engine left without taking the port file: start-up gives up with 8008.
            Assert.Equal(Definitions.ReturnResult.Failed, fixture.Result);
            Assert.Equal(8008, fixture.Message.ErrorNumber);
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
            XMLRemotingPort ports;
            XMLRemotingPortFile.GetDocument(out ports);

            // As the engine does: through the controller's remoting port.
            RemotingClient.GetRemotingObjectProvider(ports.Port2.ToString()).PushXMLStatus(status);

            Assert.True(raised.WaitOne(5000));
            Assert.Equal("Documents", started);
        }
    }
}

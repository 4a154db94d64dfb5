using Fenriro.Common;
using Fenriro.SystemController;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// The manager's side of the handshake with the real engine exe: the port file, the launch,
    /// the engine deleting the file, the connection and the first push of the master.
    /// </summary>
    public class EngineTests : IClassFixture<MasterPathFixture>
    {
        [Fact]
        public void SystemControllerStartsTheEngineAndStopsIt()
        {
            MessageEventArgs message;
            Definitions.ReturnResult result = SystemController.SystemController.Instance.SystemControllerInitialise(true, "test", out message);
            SystemController.SystemController.Instance.SystemControllerDiscard(false);

            Assert.Equal(Definitions.ReturnResult.SUCCESS, result);
        }
    }
}

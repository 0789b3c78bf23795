using System.Drawing;
using Xunit;

namespace DemoEditor.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ClearRunsOnTheDevice()
        {
            TrackBar tb = Rig.Fresh();
            Function clear = Rig.Set(Rig.Fn("SceneHelper.clearBuffers"), 1, 1f, 2, Color.Red);
            Rig.AddPart(tb, "p", 0, 2, 0, clear);
            tb.render(1.0, 0.01f);
            Assert.Equal(Color.Red.ToArgb(), Rig.Device.LastClearColor.ToArgb());
        }
    }
}

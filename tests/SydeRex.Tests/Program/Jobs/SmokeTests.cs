using System;
using SydeRex.Tests.Program.Support;
using Valmebex.SydeRex.Application;
using Xunit;

namespace SydeRex.Tests.Program.Jobs
{
    [Collection("DataFolder")]
    public class SmokeTests
    {
        [Fact]
        public void ManagerFindsTheDeviceAndReadsItsVersion()
        {
            using (new DeviceSide("device.txt"))
                Assert.Equal(new Version(2, 10), Device.GetCommsVersion());
        }
    }
}

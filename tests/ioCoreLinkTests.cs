/*
 * Tests ioCoreLink with xUnit: the processor count taken from NUMBER_OF_PROCESSORS, the growing
 * value of getCpuIdle and the interval-capped value of getCpuIdleSimple. Busy loops and a spinning
 * child shell use CPU between samples.
 */
using System;
using System.Diagnostics;
using io_systemCore;
using Xunit;

public class ioCoreLinkTests {
    /// <summary>
    /// Spins rather than sleeps, so the thread consumes CPU for ms milliseconds.
    /// </summary>
    static void busy(int ms) {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < ms) { }
    }

    [Fact]
    public void cpuCountComesFromTheVariable() {
        string old = Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS");
        try {
            Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", "4");
            Assert.Equal(4, new ioCoreLink().cpuCount);
            // Unset, zero and 16 all expect a fallback count of one.
            foreach (string value in new[] { null, "0", "16" }) {
                Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", value);
                Assert.Equal(1, new ioCoreLink().cpuCount);
            }
        } finally {
            // Restores the original value for later tests.
            Environment.SetEnvironmentVariable("NUMBER_OF_PROCESSORS", old);
        }
    }

    [Fact]
    public void cpuIdleGrowsAndNeverGoesBack() {
        ioCoreLink link = new ioCoreLink();
        double first = link.getCpuIdle(0);
        Assert.True(first > 0);
        busy(300);
        Assert.True(link.getCpuIdle(0) > first);
        // After a huge argument, a call with 0 returns the same value, so the result never
        // decreases.
        double high = link.getCpuIdle(1e9);
        Assert.Equal(high, link.getCpuIdle(0));
    }

    [Fact]
    public void cpuIdleSimpleIsCappedAtOneInterval() {
        ioCoreLink link = new ioCoreLink(500);
        Assert.Equal(500, link.getCpuIdleSimple());
        busy(300);
        Assert.InRange(link.getCpuIdleSimple(), double.Epsilon, 500);
        link.setTimeInterval(100);
        busy(300);
        Assert.Equal(100, link.getCpuIdleSimple());
        Assert.InRange(new ioCoreLink(2000).getCpuIdleSimple(), double.Epsilon, 2000);
    }

    [Fact]
    public void cpuIdleSimpleResetsWhenTimeGoesBack() {
        ioCoreLink link = new ioCoreLink(500);
        // An endless shell loop in another process uses CPU for about a second before sampling.
        Process child = Process.Start("sh", "-c \"while :; do :; done\"");
        System.Threading.Thread.Sleep(1000);
        link.getCpuIdleSimple();
        child.Kill();
        child.WaitForExit();
        Assert.Equal(0, link.getCpuIdleSimple());
        Assert.True(link.getCpuIdleSimple() < 500);
    }
}

/*
 * Runs the real CommsModule and CommsModuleExtended over a pseudo-terminal pair, with the test
 * writing the device's replies. Exchange opens the device end, runs the device script and the
 * module call on two tasks, and returns the module's CommsResult. Each test checks the result
 * code, the parsed reply data and any bytes the device read. BlockedContext models a UI thread
 * that never runs posted work.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SydeRex.Tests.Support;
using Valmebex.CommsObserver;
using Xunit;

namespace SydeRex.Tests.Comms
{
    // The test plays the device on the other end of a pty pair; the real CommsModule talks to it through SerialPort.
    public class CommsModuleTests
    {
        // Runs the device side while the module executes; bounded so a hung exchange fails instead of hanging.
        static CommsResult Exchange<T>(PtyPair pty, T module, Action<SerialPort> device, Func<T, CommsResult> call)
        {
            using (var s = pty.OpenDeviceEnd())
            {
                // Device and module run at once, since each waits on the other's writes, and
                // waiting on both keeps one exchange from running into the next on the same pair.
                var peer = Task.Run(() => device(s));
                var result = Task.Run(() => call(module));
                Assert.True(result.Wait(5000), "module call did not return");
                Assert.True(peer.Wait(5000), "device side did not finish");
                return result.Result;
            }
        }

        // The context of a UI thread that is blocked in the call: what is posted to it never runs.
        class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void CommandGoesOutWithCrAndReplyLinesAreParsed()
        {
            using (var pty = new PtyPair())
            {
                var module = new CommsModule(pty.ProgramEnd, "PX000123");
                string sent = null;
                var r = Exchange(pty, module, s =>
                {
                    sent = s.ReadTo("\r");
                    // The reply mixes forms: "Name:" and "NAME:" keys fold to upper case with the
                    // first kept, "EPOCH 1 : 02:30" splits at its first colon with spaces trimmed,
                    // "%DBG" and the colon-less line are dropped, "!" lines go under AUDIO, and
                    // "*200 OK" ends the reply.
                    s.Write("\r\nName: M02H30\r\nEPOCH 1 : 02:30\r\nNAME: other\r\n%DBG: x\r\nno colon\r\n!A1\r\n*200 OK\r\n");
                }, m => m.ExecuteCommand("/CFG", 2000, null, 0, 0));
                Assert.Equal("/CFG", sent);
                Assert.Equal(ResultCodes.OK, r.result_code);
                Assert.True(r.Success);
                Assert.StartsWith("*200 OK", r.result_line);
                Assert.Equal(new[] { "AUDIO", "EPOCH 1", "NAME" }, r.ResultData.Keys.OrderBy(k => k));
                Assert.Equal("M02H30", r.ResultData["NAME"]);
                Assert.Equal("02:30", r.ResultData["EPOCH 1"]);
                Assert.StartsWith("!A1", r.ResultData["AUDIO"]);

                // a status line without digits
                r = Exchange(pty, module, s => { s.ReadTo("\r"); s.Write("*OK!\r\n"); }, m => m.ExecuteCommand("/RTC", 2000));
                // "*OK!" has the status mark but no number, so it maps to PC_UNKNOWN_RESULT_CODE
                // rather than OK.
                Assert.Equal(ResultCodes.PC_UNKNOWN_RESULT_CODE, r.result_code);
                module.CloseCOM();
            }
        }

        [Fact]
        public void TildeGetsTheBufferWrittenBackOrWaitingForDataWithoutOne()
        {
            using (var pty = new PtyPair())
            {
                var module = new CommsModule(pty.ProgramEnd, "PX000123");
                // Distinct byte values, i × 7, make a shifted or short read fail the comparison.
                var buffer = Enumerable.Range(0, 60).Select(i => (byte)(i * 7)).ToArray();
                var got = new byte[51];
                var r = Exchange(pty, module, s =>
                {
                    Assert.Equal("/SCRIPTLOAD=1", s.ReadTo("\r"));
                    // "~" asks for the payload, and the module answers with count bytes from
                    // offset, here 51 bytes from index 5, then waits for the status line.
                    s.Write("~\r\n");
                    for (int n = 0; n < got.Length;) n += s.Read(got, n, got.Length - n);
                    s.Write("*200\r\n");
                }, m => m.ExecuteCommand("/SCRIPTLOAD=1", 2000, buffer, 5, 51));
                Assert.Equal(ResultCodes.OK, r.result_code);
                Assert.Equal(buffer.Skip(5).Take(51), got);

                // With no buffer to send, a "~" reply ends the call as WAITING_FOR_DATA.
                r = Exchange(pty, module, s => { s.ReadTo("\r"); s.Write("~\r\n"); }, m => m.ExecuteCommand("/SCRIPTLOAD=1", 2000));
                Assert.Equal(ResultCodes.WAITING_FOR_DATA, r.result_code);
                module.CloseCOM();
            }
        }

        [Fact]
        public void NoReplyIsComTimeoutAndNoPortIsCommsNotFound()
        {
            using (var pty = new PtyPair())
            {
                var module = new CommsModule(pty.ProgramEnd, "PX000123");
                // The device reads the command but never answers, so the 300 ms limit yields
                // COM_TIMEOUT.
                var r = Exchange(pty, module, s => s.ReadTo("\r"), m => m.ExecuteCommand("/CFG", 300));
                Assert.Equal(ResultCodes.COM_TIMEOUT, r.result_code);
                module.CloseCOM();
                // A port that does not exist fails before any exchange, with PC_COMMS_NOT_FOUND.
                Assert.Equal(ResultCodes.PC_COMMS_NOT_FOUND, new CommsModule(pty.ProgramEnd + "-gone", "").ExecuteCommand("/CFG").result_code);
            }
        }

        [Fact]
        public void StatusWithASpaceTwoAudioLinesAndCodesOutsideTheTableAreRead()
        {
            using (var pty = new PtyPair())
            {
                var module = new CommsModule(pty.ProgramEnd, "PX000123");
                // The status may have a space after "*", and of two audio lines the first is kept.
                var r = Exchange(pty, module, s => { s.ReadTo("\r"); s.Write("!A1\r\n!A2\r\n* 200 OK\r\n"); }, m => m.ExecuteCommand("/CORDUMP=1", 2000));
                Assert.Equal(ResultCodes.OK, r.result_code);
                Assert.Equal("!A1", r.ResultData["AUDIO"]);
                module.CloseCOM();
            }
            var parsed = new CommsResult();
            Assert.True(parsed.Parse("* 200 OK"));
            Assert.True(parsed.Success);
            var noStatus = new CommsResult();
            // Parse returns true only for a status line, so a data line leaves Success false.
            Assert.False(noStatus.Parse("NAME: M02H30"));
            Assert.False(noStatus.Success);
            // For this code the description is its enum name.
            Assert.Equal("UNKNOWN_COMMAND", new CommsResult { result_code = ResultCodes.UNKNOWN_COMMAND }.ResultDescription());
        }

        [Fact]
        public void ExtendedModuleReadsAChunkedReplySendsTheGivenBufferPartAndTimesOut()
        {
            using (var pty = new PtyPair())
            {
                // The extended module sends the payload right after the command without waiting
                // for "~", and must join a status line split across writes 300 ms apart.
                var module = new CommsModuleExtended(pty.ProgramEnd, "PX000123");
                var buffer = Enumerable.Range(0, 60).Select(i => (byte)(i * 7)).ToArray();
                var got = new byte[51];
                var r = Exchange(pty, module, s =>
                {
                    Assert.Equal("/SCRIPTLOAD=1", s.ReadTo("\r"));
                    for (int n = 0; n < got.Length;) n += s.Read(got, n, got.Length - n);
                    s.Write("NAME: M02H30\r\n*2");
                    Thread.Sleep(300);
                    s.Write("00 OK\r\n");
                }, m => m.ExecuteCommand("/SCRIPTLOAD=1", 2000, buffer, 5, 51));
                Assert.Equal(ResultCodes.OK, r.result_code);
                Assert.Equal(buffer.Skip(5).Take(51), got);

                // the blocking call made on a UI thread
                r = Exchange(pty, module, s => { s.ReadTo("\r"); s.Write("*200 OK\r\n"); }, m =>
                {
                    // Anything posted to this context is dropped, so the call returns only if it
                    // completes without the caller's context.
                    SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                    try { return m.ExecuteCommand("/CFG"); } finally { SynchronizationContext.SetSynchronizationContext(null); }
                });
                Assert.Equal(ResultCodes.OK, r.result_code);

                // Silence again ends in COM_TIMEOUT within the 300 ms limit.
                r = Exchange(pty, module, s => s.ReadTo("\r"), m => m.ExecuteCommand("/CFG", 300, null, 0, 0));
                Assert.Equal(ResultCodes.COM_TIMEOUT, r.result_code);
                module.CloseCOM();
            }
        }
    }
}

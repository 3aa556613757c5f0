using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TALSATOR;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 008 TALSATOR: LEDHandle through the LEDSender2010 stand-in (stubs/LEDSender), which records each SendToScreen
    /// in Log/LEDSender.txt beside the app.
    /// </summary>
    public class LedTests
    {
        [Fact]
        public void LedHandleWithTwoDisplayObjectsReachesTheScreen()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "LEDSender.txt");
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string a = "欢迎光临 " + tag, b = "Door 2 open " + tag;
            var led = new LEDHandle("127.0.0.1", 5005, 2);
            try
            {
                led.AddTaskList(new List<MSendData>
                {
                    new MSendData { id = "1", index = 0, strValue = a, LaName = "L1" },
                    new MSendData { id = "2", index = 1, strValue = b, LaName = "L2", top = 20 },
                });
                // LEDHandle may hand the full send to its resend thread: wait for the line
                string line = null;
                for (int i = 0; i < 100 && line == null; i++, System.Threading.Thread.Sleep(50))
                    line = File.Exists(log) ? File.ReadAllLines(log, Encoding.UTF8).FirstOrDefault(l => l.Contains(a)) : null;
                Assert.NotNull(line);
                Assert.Contains("SendToScreen host=127.0.0.1 rmtPort=6666 locPort=5005", line);
                Assert.Contains("Text:" + a, line);
                Assert.Contains("Text:" + b, line);
            }
            finally
            {
                led.StopSendTask();
            }
        }
    }
}

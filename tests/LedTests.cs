/*
 * Two LED paths are tested, each through the files and database rows the program itself uses. The
 * first links a map label to an LED config, reloads the in-memory label table, runs one map-to-LED
 * send, and finds the label text and position in that LED's map data. The second gives an
 * LEDHandle two display objects and waits for one SendToScreen log line carrying both texts.
 * Random eight-character tags keep rows and log lines from earlier runs from matching, and waits
 * poll with short sleeps because sending happens on other threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TALSATOR;
using WebServer;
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
        public void MapLabelIsHandedToItsLedScreen()
        {
            Mediator m = Mediator.GetMediator();
            // Waits up to 300 × 100 ms = 30 s for the mediator's start-up loads, which the map and
            // LED calls below read.
            for (int i = 0; i < 300 && !m.Inited; i++) System.Threading.Thread.Sleep(100);
            string text = "MAP " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string item = m.InsertUserMap("1", "label", "{\"Name\":\"" + text + "\",\"link\":\"none\"}", "L", "");
            // The final assertion expects left == 20, so the "20px" given here ends up as the
            // number 20 in the map data.
            m.UpdateMapSize("1", item, "{\"top\":\"10px\",\"left\":\"20px\",\"width\":\"100px\",\"height\":\"30px\"}");
            var dal = new DALLedConfig();
            dal.AddLedConfig(new MLedConfig { Name = text, IP = "127.0.0.1", Port = 5005, Scale = 100, Enable = 0 });
            // Single() throws on zero or several matches, so the unique name must find exactly
            // this run's row.
            int led = dal.QueryAllLedConfig().Rows.Cast<System.Data.DataRow>().Where(r => r["Name"].ToString() == text).Select(r => Convert.ToInt32(r["ID"])).Single();
            dal.AddLedConfigLabel(new MLedConfigLabel { LedID = led, MapOID = item });
            // Setting the flag and calling QueryData reloads the label table now, so the new
            // LED-to-map link is seen without waiting for its task.
            MemoryTBHandle.LedConfigLabel.SetIsTaskQueryDataTrue();
            ((WebServer.MemoryTable.MemoryTask)MemoryTBHandle.LedConfigLabel).QueryData();
            m.SetMapRealDataSend();                      // what MapDataToLedTask calls each second
            // GroupID is the LED config's ID, so only labels linked to this LED come back.
            var data = (List<WebServer.ExternalData.Model.MapObj>)WebServer.ExternalData.MapDataHandle.GetMapData(new System.Collections.Hashtable { { "GroupID", led.ToString() } });
            Assert.Contains(data, o => o.value == text && o.left == 20);
            dal.DeleteLedConfig(new MLedConfig { ID = led });
        }

        [Fact]
        public void LedHandleWithTwoDisplayObjectsReachesTheScreen()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "LEDSender.txt");
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string a = "欢迎光临 " + tag, b = "Door 2 open " + tag;
            string all = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "AllSendLedLog.txt");
            // Lines already in the log are counted so only a "SendAll:" written by this handle
            // ends the wait.
            int before = Lines(all).Length;
            var led = new LEDHandle("127.0.0.1", 5005, 2);
            try
            {
                // the handle's start-up pass fills TaskList on the pool (and logs SendAll:); hand the objects on after it
                for (int i = 0; i < 100 && !Lines(all).Skip(before).Any(l => l.TrimEnd('\r').EndsWith("SendAll:")); i++)
                    System.Threading.Thread.Sleep(50);
                led.AddTaskList(new List<MSendData>
                {
                    new MSendData { id = "1", index = 0, strValue = a, LaName = "L1" },
                    new MSendData { id = "2", index = 1, strValue = b, LaName = "L2", top = 20 },
                });
                // LEDHandle may hand the full send to its resend thread: wait for the line
                string line = null;
                // Polls up to 100 × 50 ms = 5 s; the sleep sits in the loop's step, so the first
                // check runs at once.
                for (int i = 0; i < 100 && line == null; i++, System.Threading.Thread.Sleep(50))
                    line = Lines(log).FirstOrDefault(l => l.Contains(a));
                Assert.NotNull(line);
                Assert.Contains("SendToScreen host=127.0.0.1 rmtPort=6666 locPort=5005", line);
                Assert.Contains("Text:" + a, line);
                // Both texts on the same line show the two objects went out in one send.
                Assert.Contains("Text:" + b, line);
            }
            finally
            {
                // Stops the handle's send task even when an assertion fails.
                led.StopSendTask();
            }
        }

        static string[] Lines(string path)
        {
            // A missing log file reads as no lines.
            if (!File.Exists(path)) return new string[0];
            // FileShare.ReadWrite | Delete lets the file be read while a writer holds it open;
            // splitting on '\n' alone leaves '\r' on each line, hence the TrimEnd('\r') above.
            using (var r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
                return r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

/*
 * Holds the settings for one outgoing command: the target controller (a null controller is
 * rejected at construction), a maximum step, a result flag and command text that callers may
 * change afterwards, and a fixed show flag.
 */
using System;
using NorleVo;
using AcsSystem;
using TALSATOR;
using System.Drawing.Imaging;
using zkemkeeper;

namespace WebServer
{
    public class SendCmd
    {
        public APControl Controller { get; }
        public double MaxStep { get; }
        public bool Result { get; set; }
        public string CommandStr { get; set; }
        public bool Show100 { get; }

        public SendCmd(APControl control, double max, bool ret, string command, bool show)
        {
            Controller = control ?? throw new ArgumentNullException("control");
            MaxStep = max;
            Result = ret;
            CommandStr = command;
            Show100 = show;
        }
    }
}

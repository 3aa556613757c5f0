// Examples for the small libraries (see README "Examples"):
//   websocket [port]  010 WebSocketsHelper answers a client's message with the ID-card reader stand-in's card
//   hikvision         003 EmpOperation sends two people (cards and faces) to the Hikvision stand-in (stubs/CHCNetSDK)
//   faceconfig        007 FaceConfig.DataHandle converters
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ACSHKFACE.SDKHandle;
using CHCNet;
using WebSockeTool;

static class Program
{
    /// <summary>
    /// Runs the demo named by the first argument and returns its exit code. No argument or an
    /// unknown one prints usage and returns 2.
    /// </summary>
    static int Main(string[] args)
    {
        // Creates the Log folder that writers such as VideoToolLog append to; without it their
        // writes fail silently.
        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Log");
        switch (args.Length > 0 ? args[0] : "")
        {
            // The port defaults to 8090; a non-numeric port argument makes int.Parse throw.
            case "websocket": return WebSocket(args.Length > 1 ? int.Parse(args[1]) : 8090);
            case "hikvision": return Hikvision();
            case "faceconfig": return FaceConfig();
        }
        Console.WriteLine("usage: Examples.exe websocket [port] | hikvision | faceconfig");
        return 2;
    }

    static int WebSocket(int port)
    {
        var tool = new WebSocketsHelper(port);
        string reply = null;
        var got = new ManualResetEventSlim();
        using (var client = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + port + "/"))
        {
            // The handler signals got so Main can continue; if several messages arrive, reply
            // keeps the last one.
            client.OnMessage += (s, e) => { reply = e.Data; got.Set(); };
            client.Connect();
            client.Send("read");
            // Waits at most 5 seconds. On timeout reply stays null, which gives exit code 1.
            got.Wait(5000);
        }
        // The server is stopped only after the client has been disposed by the using block.
        tool.StopServer();
        Console.WriteLine(reply ?? "no answer");
        return reply == null ? 1 : 0;
    }

    static int Hikvision()
    {
        var done = new ManualResetEventSlim();
        MessageHandble.OnMessage = Console.WriteLine;
        // Only a progress value of exactly "100" releases the wait; otherwise the wait times out
        // after 30 seconds and the exit code is 1.
        MessageHandble.OnCmdStatus = (serial, pct) => { Console.WriteLine(serial + " " + pct + "%"); if (pct == "100") done.Set(); };
        var people = new List<Hashtable> { Person("1001", "张三", "12345"), Person("1002", "李四", "67890") };
        // Both people are sent in one batch call.
        new EmpOperation(0, "HK0001").BatchAddEmpInfo(people, "HK0001");
        done.Wait(30000);
        // Lists what the device stored, pairing each card with its face data by card key. A card
        // without a face prints 0 bytes.
        foreach (var card in HCNetDevice.Cards)
        {
            byte[] face;
            HCNetDevice.Faces.TryGetValue(card.Key, out face);
            // byName is a fixed-size byte array, so trailing zero bytes are trimmed after UTF-8
            // decoding.
            Console.WriteLine("device: card {0} employee {1} name {2} valid {3}-{4:00}-{5:00}..{6}-{7:00}-{8:00} face {9} bytes", card.Key, card.Value.dwEmployeeNo,
                System.Text.Encoding.UTF8.GetString(card.Value.byName).TrimEnd('\0'),
                card.Value.struValid.struBeginTime.wYear, card.Value.struValid.struBeginTime.byMonth, card.Value.struValid.struBeginTime.byDay,
                card.Value.struValid.struEndTime.wYear, card.Value.struValid.struEndTime.byMonth, card.Value.struValid.struEndTime.byDay, face == null ? 0 : face.Length);
        }
        return done.IsSet ? 0 : 1;
    }

    static Hashtable Person(string employeeNo, string name, string cardNo)
    {
        // Draws a plain 120x160 portrait (a beige ellipse on white) and saves it next to the
        // executable as face plus the employee number plus .jpg, for photoPath.
        string photo = AppDomain.CurrentDomain.BaseDirectory + "face" + employeeNo + ".jpg";
        using (var bmp = new Bitmap(120, 160))
        {
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillEllipse(Brushes.Bisque, 20, 20, 80, 110);
            }
            bmp.Save(photo, ImageFormat.Jpeg);
        }
        var hs = new Hashtable();
        hs["byCardNo"] = cardNo;
        hs["byCardValid"] = "1";
        hs["sTime"] = "2024-01-01 00:00:00";
        hs["eTime"] = "2099-12-31 23:59:59";
        hs["dwEmployeeNo"] = employeeNo;
        hs["byTempName"] = name;
        hs["photoPath"] = photo;
        return hs;
    }

    static int FaceConfig()
    {
        var dt = new DataTable();
        dt.Columns.Add("ID");
        dt.Columns.Add("Name");
        dt.Rows.Add(7, "Door 1");
        // Turns the one-row table into a Hashtable and prints it next to converter results for the
        // inputs 0, "42" and a non-numeric string.
        Hashtable row = global::FaceConfig.DataHandle.GetToHashtable(dt);
        Console.WriteLine("ToIDString(0) = '{0}', ToIDString(\"42\") = '{1}', ToInt(\"x\") = {2}, row = {3} {4}",
            global::FaceConfig.DataHandle.ToIDString(0), global::FaceConfig.DataHandle.ToIDString("42"),
            global::FaceConfig.DataHandle.ToInt("x"), row["ID"], row["Name"]);
        return 0;
    }
}

// Stand-in for the host data server that loads the plug-in: it reads a project file, starts the
// plug-in and turns typed commands into TriggerDispatcher calls.
using System;
using System.Linq;
using CaoSQLExternalTriggerDispatcher;
using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host.exe <project file>");
                return 2;
            }
            var project = ProjectFile.Load(args[0]);
            var dispatcher = TriggerDispatcher.GetInstance();
            dispatcher.InitTrigger(project.InitInfo);
            if (project.DBInfo != null)
            {
                dispatcher.InitDBTrigger(project.DBInfo);
            }
            uint sequenceNo = 0;
            int messageSerial = 0;
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    if (words.Length == 2 && (words[0] == "fire" || words[0] == "reset" || words[0] == "perf") && !project.Triggers.ContainsKey(words[1]))
                    {
                        Console.WriteLine("unknown trigger: " + words[1]);
                    }
                    else if (words[0] == "fire" && words.Length == 2)
                    {
                        dispatcher.DispatchTrigger(project.CreateConfigData(words[1], ++sequenceNo));
                    }
                    else if (words[0] == "reset" && words.Length == 2)
                    {
                        dispatcher.ResetTrigger(words[1]);
                    }
                    else if (words[0] == "set" && words.Length == 4)
                    {
                        project.DataAccess.SetValue(words[1], words[2], ProjectFile.ParseValue(words[3]));
                        dispatcher.SendChangeItem(words[1], words[2]);
                    }
                    else if (words[0] == "state" && words.Length == 3)
                    {
                        dispatcher.SendChangeState(words[1], int.Parse(words[2]));
                    }
                    else if (words[0] == "message" && words.Length >= 4)
                    {
                        var text = string.Join(" ", words.Skip(3));
                        dispatcher.SendMessage(new CaoSQLMessageEventModel(words[1], DateTime.Now, text, "", int.Parse(words[2]), ++messageSerial, "Host", text));
                    }
                    else if (words[0] == "measure" && words.Length == 1)
                    {
                        dispatcher.StartMeasureAsyncTrigger();
                    }
                    else if (words[0] == "perf" && words.Length == 2)
                    {
                        var list = dispatcher.GetAsyncPerformanceList(words[1]);
                        Console.WriteLine("{0} timings", list == null ? 0 : list.Count);
                        foreach (var info in list ?? new AsyncTriggerPerformanceInfo[0])
                        {
                            Console.WriteLine("  #{0}: {1} ms ({2} to {3})", info.ExecuteSequenceNo, info.EndTime - info.StartTime, info.StartTime, info.EndTime);
                        }
                    }
                    else
                    {
                        Console.WriteLine("unknown command: " + line.Trim());
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("failed: " + e.Message);
                }
            }
            dispatcher.TerminateTrigger();
            return 0;
        }
    }
}

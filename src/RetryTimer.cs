/*
 * Drives periodic retries per backup directory. Setup reads plugin settings and keeps one counter
 * for each entry with retry enabled and a positive interval. A one-second timer then increments
 * every counter and hands its directory to RetryThread when the counter reaches the interval.
 * Calling Setup again replaces all counters with fresh ones at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonHelpers;

namespace CaoSQLExternalTriggerDispatcher
{
  internal class RetryCountModel
  {
    public int Count { get; set; }

    public int MaxCount { get; set; }

    public string BackupDir { get; set; }
  }

  internal static class RetryTimer
  {
    static System.Timers.Timer tim = null;
    static List<RetryCountModel> m_retryCountModelList = new List<RetryCountModel>();
    static RetryTimer()
    {
      tim = new System.Timers.Timer();
      tim.Interval = 1000;
      tim.Elapsed += new System.Timers.ElapsedEventHandler(tim_Elapsed);
    }
    public  static void Setup()
    {
      m_retryCountModelList.Clear();

      TreeCollection<string> pluginData = DataOnProjectFile.PluginData;
      if (pluginData != null && pluginData.Count() > 0)
      {
        foreach (TreeCollection<string> pdata in pluginData.Data)
        {
          string backupDir = pdata.Key;
          var isRetry = pdata[TriggerConstants.CONFIG_RETRY] == TriggerConstants.NUM_STR_TRUE;
          // The interval counts timer ticks, i.e. seconds; an interval of 0 or less leaves the
          // directory out.
          var interval = CommonUtils.SafeToInt(pdata[TriggerConstants.CONFIG_RETRY_INTERVAL], 0);
          if (isRetry && interval > 0)
          {
            var model = new RetryCountModel() { BackupDir = backupDir, MaxCount = interval };
            m_retryCountModelList.Add(model);
          }
        }
      }
    }
    public static void Start()
    {
      tim.Start();
    }
    public static void Stop()
    {
      tim.Stop();
    }
    private static void tim_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      m_retryCountModelList.ForEach(x =>
      {
        // Example: with MaxCount 5, the fifth tick queues the directory and resets the count, so
        // the retry repeats every five seconds.
        x.Count++;
        if (x.Count >= x.MaxCount)
        {
          RetryThread.SetData(x.BackupDir);
          x.Count = 0;
        }
      });
    }
  }
}

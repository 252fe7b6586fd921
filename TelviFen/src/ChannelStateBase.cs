using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace TelviFen
{
   public enum StateEvent
   {
      DoSetChannel,
      DoQuickAnalysis,
      DoThoroughAnalysis,
      Cancel,
      Cancelled,
      Failed,
      Timeout,
      ChannelConfirmed,
      Connected,
      SetChannelDone,
      Initialized,
      SpeedTestDone,
      GetChannelDone
   }

   public enum ChangeChannelResult
   {
      Success,
      ChannelCouldNotBeChanged,
      ChannelCouldNotBeConfirmed,
      LostConnection,
      Interrupted,
      InterruptedIndefinite
   }

   public class ChangeChannelDoneEventArgs : EventArgs
   {
      public ChangeChannelDoneEventArgs(ChangeChannelResult result, uint channel)
      {
         Result = result;
         Channel = channel;
      }

      public ChangeChannelResult Result { get; private set; }

      /// <summary>The channel now in use; 0 unless the result is Success.</summary>
      public uint Channel { get; private set; }
   }

   /// <summary>What every channel operation carries: who is told the result, the channel in use before, and the access point.</summary>
   public class ChannelParams
   {
      public ChannelParams(Action<ChangeChannelDoneEventArgs> onDone, uint orgChannel, IPAddress gateway)
      {
         OnDone = onDone;
         OrgChannel = orgChannel;
         Gateway = gateway;
      }

      public Action<ChangeChannelDoneEventArgs> OnDone { get; private set; }
      public uint OrgChannel { get; private set; }
      public IPAddress Gateway { get; private set; }
   }

   public class ChangeChannelParams : ChannelParams
   {
      public ChangeChannelParams(Action<ChangeChannelDoneEventArgs> onDone, uint newChannel, uint orgChannel, IPAddress gateway) : base(onDone, orgChannel, gateway)
      {
         NewChannel = newChannel;
      }

      public uint NewChannel { get; private set; }
   }

   public class OptimizeChannelParams : ChannelParams
   {
      public OptimizeChannelParams(Action<ChangeChannelDoneEventArgs> onDone, uint orgChannel, IPAddress gateway) : base(onDone, orgChannel, gateway)
      {
      }
   }

   public class ThoroughAnalysisParams : ChannelParams
   {
      public ThoroughAnalysisParams(Action<ChangeChannelDoneEventArgs> onDone, uint orgChannel, IPAddress gateway, IEnumerable<uint> channels) : base(onDone, orgChannel, gateway)
      {
         ChannelTestList = new List<ChannelData>();
         foreach (uint channel in channels)
            ChannelTestList.Add(new ChannelData { Channel = channel });
      }

      /// <summary>The channels to test, in the order the access point visits them.</summary>
      public List<ChannelData> ChannelTestList { get; private set; }
   }

   /// <summary>The speed measured on one channel.</summary>
   public class ChannelData
   {
      public uint Channel { get; set; }
      public double Mbps { get; set; }
      public string Status { get; set; }
      public bool IsTested { get; private set; }

      public void CopyTest(ChannelData test)
      {
         Mbps = test.Mbps;
         Status = test.Status;
         IsTested = true;
      }
   }

   /// <summary>
   /// The channel operations' state machine: one current state, which each signal replaces with the state
   /// its SetEvent returns. The workers of the states run the model's operations and signal their outcome.
   /// </summary>
   public abstract class ChannelStateBase
   {
      public static MainViewModel model;
      protected static DateTime timeout = DateTime.MinValue;
      protected static DateTime timerStart = DateTime.MinValue;
      protected static int stopOperationTimeout = ZalrevelConnectionLib.Tools.GetAppSettingOrDefault("StopOperationTimeout", 3000);
      protected static int cancelTimeout = ZalrevelConnectionLib.Tools.GetAppSettingOrDefault("CancelTimeout", 10000);

      private static readonly object sync = new object();
      private static ChannelStateBase current = new ChannelState<Type>();
      private static string status;

      /// <summary>Raised with the new text whenever the operation's status changes.</summary>
      public static event Action<string> StatusChanged;

      public static string Status
      {
         get { return status; }
         protected set
         {
            status = value;
            Action<string> handler = StatusChanged;
            if (handler != null)
               handler(value);
         }
      }

      protected static void InitializeProgress(DateTime start, DateTime end)
      {
         timerStart = start;
         timeout = end;
      }

      protected static string GetString(string key)
      {
         return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
      }

      protected abstract ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list);

      public static void Signal(StateEvent stateEvent, params object[] list)
      {
         lock (sync)
         {
            current = current.SetEvent(stateEvent, list);
         }
      }

      /// <summary>For a state's constructor, while its transition is still under way.</summary>
      protected static void SignalAsync(StateEvent stateEvent)
      {
         ThreadPool.QueueUserWorkItem(state => Signal(stateEvent));
      }
   }
}

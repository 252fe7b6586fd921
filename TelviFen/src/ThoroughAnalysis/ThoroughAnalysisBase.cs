/*
 * Shared base of the thorough-analysis states. A Timeout here aborts the worker but keeps the
 * current state. IsTimeout checks the shared deadline. SetChannel ends the analysis by picking the
 * best channel and starting a direct change, or by reporting that no channel was found.
 * UpdateFailedTests marks untested entries as Failed in one of three ways: all of them, those
 * before the current channel, or by the number of reconnect cycles missed. lastConnection is
 * static, so it keeps its value as the loop replaces one state with the next.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TelviFen.ThoroughAnalysis
{
   public class ThoroughAnalysisBase : ChannelState<ThoroughAnalysisParams>
   {
      /// <summary>
      /// Stays DateTime.MinValue until Initializing sets it; updated on each connection or
      /// confirmed channel.
      /// </summary>
      protected static DateTime lastConnection = DateTime.MinValue;

      public ThoroughAnalysisBase(ThoroughAnalysisParams thoroughAnalysisParams) : base(thoroughAnalysisParams)
      {
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            // The state stays in place after the worker is aborted and waits for a later event;
            // Reconnecting overrides this case.
            case StateEvent.Timeout:
            {
               StopThread();
               return this;
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
      protected bool IsTimeout()
      {
          // Less than 1 ms remaining counts as expired, as does a deadline cleared to
          // DateTime.MinValue.
          if((timeout - DateTime.Now).TotalMilliseconds < 1)
         {
            return true;
         }
         return false;
      }
      protected ChannelStateBase SetChannel()
      {
         // Every untested entry is marked Failed first, so no entry is left without a status when
         // the best channel is chosen.
         UpdateFailedTests(true, null);
         uint optimalChannel = model.GetBestChannel(channelParams);
         // A result of 0 is treated as no channel; the deadline is then cleared and OnDone
         // receives ChannelCouldNotBeChanged.
         if(optimalChannel != 0)
         {
            ChangeChannelParams changeChannelParams = new ChangeChannelParams(channelParams.OnDone, optimalChannel, channelParams.OrgChannel, channelParams.Gateway);
            return new TelviFen.SetChannel.SetChannel(changeChannelParams);
         }
         ResetTimeout();
         Status = GetString("NoOptimalChannel");
         AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
         return new ChannelState<Type>();
      }
      protected void UpdateFailedTests(bool updateAll, uint? currentChannel)
      {
         // updateAll marks every untested entry; a given currentChannel marks untested entries
         // before it; null falls back to counting missed cycles.
         if(updateAll)
         {
            foreach(ChannelData test in channelParams.ChannelTestList)
            {
               if(test.IsTested == false)
               {
                  test.Status = GetString("Failed");
               }
            }
         }
         else if(currentChannel != null)
         {
            // Example: for the list 1, 6, 11 with only channel 1 tested and currentChannel 11,
            // only entry 6 is marked Failed.
            foreach(ChannelData test in channelParams.ChannelTestList)
            {
               if(test.Channel == currentChannel && currentChannel != null)
               {
                  break;
               }
               else if(test.IsTested == false)
               {
                  test.Status = GetString("Failed");
               }
            }
         }
         else
         {
            TimeSpan span = DateTime.Now - lastConnection;
            // Counts whole cycles since the last connection, rounded down; 65000 ms at a
            // CycleChannelsTimeout of 30000 gives 2.
            uint missedConnections = (uint)(span.TotalMilliseconds / model.CycleChannelsTimeout);
            if(missedConnections == 0)
            {
               // Avoid race conditions
               return;
            }
            // The last tested entry in list order is the reference point; when no entry is tested,
            // nothing is marked.
            uint? lastTestedChannel = null;
            foreach(ChannelData test in channelParams.ChannelTestList)
            {
               if(test.IsTested == true)
               {
                  lastTestedChannel = test.Channel;
               }
            }
            if(lastTestedChannel == null)
            {
               return;
            }
            // Both loops share one enumerator, so the second loop starts right after
            // lastTestedChannel.
            IEnumerator<ChannelData> testEnumerator = channelParams.ChannelTestList.GetEnumerator();
            while(testEnumerator.MoveNext())
            {
               if(testEnumerator.Current.Channel == lastTestedChannel)
               {
                  break;
               }
               else if(testEnumerator.Current.IsTested == false)
               {
                  testEnumerator.Current.Status = GetString("Failed");
               }
            }
            // Marks untested entries among at most missedConnections entries after the reference
            // point. The count drops for tested entries as well. Example: with missed 2, list 1,
            // 6, 11, 13 and 6 last tested, entries 11 and 13 are marked if untested.
            while(testEnumerator.MoveNext() && missedConnections-- > 0)
            {
               if(testEnumerator.Current.IsTested == false)
               {
                  testEnumerator.Current.Status = GetString("Failed");
               }
            }
         }
      }
    }
}

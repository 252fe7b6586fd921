/*
 * Central loop of the thorough analysis: each instance waits for the adapter to reconnect, and the
 * channel it lands on decides the next step. An untested channel from the list leads to
 * SpeedTesting, and anything else leads to another Reconnecting. The loop ends through SetChannel
 * when the overall deadline in timeout has passed, or when every entry is tested or marked and the
 * adapter is back on OrgChannel. Entries skipped between connections are marked Failed by
 * UpdateFailedTests.
 */
using System;
using System.Threading;

namespace TelviFen.ThoroughAnalysis
{
   public class Reconnecting : ThoroughAnalysisBase
   {
      public Reconnecting(ThoroughAnalysisParams thoroughAnalysisParams, bool changeChannelDelay) : base(thoroughAnalysisParams)
      { 
         // Each attempt gets its own deadline of one CycleChannelsTimeout. If the overall deadline
         // has passed or been cleared, Failed is raised instead, and SetEvent then sees IsTimeout
         // and ends the analysis.
         if(timeout > DateTime.Now)
         {
            StartThread(new ParameterizedThreadStart(model.AdapterReconnect), new object[] {DateTime.Now + TimeSpan.FromMilliseconds(model.CycleChannelsTimeout), changeChannelDelay}); 
         }
         else
         {
            SignalAsync(StateEvent.Failed);
         }
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.Connected:
            {
               StopTimer();
               lastConnection = DateTime.Now;
               // Once past the overall deadline, the analysis ends with the results so far,
               // whatever channel was reported.
               if(IsTimeout() == true)
               {
                  return SetChannel();
               }
               
               uint channel = (uint)list[0];
               ChannelData testedChannel = null;
               if(channel == 0)
               {
                  // Connect failed
                  return new Reconnecting(channelParams, true);
               }
               else 
               {
                  // Untested entries listed before the reported channel are marked Failed, since
                  // the adapter moved past them.
                  UpdateFailedTests(false, channel);
                  int testedChannels = 0;
                  foreach(ChannelData test in channelParams.ChannelTestList)
                  {
                     // An entry counts as done when it is tested or already has a status such as
                     // Failed. Example: 3 entries, two tested and one marked Failed, give 3, which
                     // ends the loop if the adapter is on OrgChannel.
                     if(test.IsTested == true || String.IsNullOrEmpty(test.Status) == false)
                     {
                        testedChannels++;
                     }
                     if(test.Channel == channel)
                     {
                        testedChannel = test;
                     }
                  }
                  if(testedChannels >= channelParams.ChannelTestList.Count && channel == channelParams.OrgChannel)
                  {
                     return SetChannel();
                  }

                  // A channel outside the list, or one already tested, only leads to another
                  // reconnect.
                  if(testedChannel != null && testedChannel.IsTested == false)
                  {
                     return new SpeedTesting(channelParams, channel);
                  }
                  return new Reconnecting(channelParams, true);
               }
            }
            case StateEvent.Timeout:
            {
               StopTimer();
               if(IsTimeout() == true)
               {
                  return SetChannel();
               }
               // Passing null makes UpdateFailedTests mark entries by the time elapsed since
               // lastConnection.
               UpdateFailedTests(false, null);
               return new Reconnecting(channelParams, false);
            }
            case StateEvent.Failed:
            {
               StopTimer();
               if(IsTimeout() == true)
               {
                  return SetChannel();
               }
               // Handled the same as Timeout: a missed deadline ends the analysis, and otherwise
               // skipped entries are marked and a new attempt starts.
               UpdateFailedTests(false, null);
               return new Reconnecting(channelParams, false);
            }
            default:
            {
               StopTimer();
               return base.SetEvent(stateEvent);
            }
         }
      }
   }

}

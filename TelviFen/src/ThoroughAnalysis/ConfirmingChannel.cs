/*
 * Thorough-analysis step that confirms the channel whose results were just read. Whether
 * ConfirmChannel reports ChannelConfirmed or Failed, the loop goes on with another Reconnecting.
 * Progress is recomputed from the channel's position in the test list.
 */
using System;
using System.Threading;

namespace TelviFen.ThoroughAnalysis
{
   public class ConfirmingChannel : ThoroughAnalysisBase
   {
      private uint channel;
      public ConfirmingChannel(ThoroughAnalysisParams thoroughAnalysisParams, ChannelData channelTest) : base(thoroughAnalysisParams)
      { 
         channel = channelTest.Channel;
         StartThread(new ParameterizedThreadStart(model.ConfirmChannel), new object[] {channel});
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         // Only a confirmed channel counts as a connection; after Failed, lastConnection stays old
         // and UpdateFailedTests later counts the gap as missed cycles.
         if(stateEvent == StateEvent.ChannelConfirmed)
         {
            lastConnection = DateTime.Now;
         }
         switch(stateEvent)
         {
            case StateEvent.ChannelConfirmed:
            case StateEvent.Failed:
            {
               // entry ends as the 1-based position of the channel, or as Count if the channel is
               // not in the list.
               int entry = 0;
               foreach(ChannelData test in channelParams.ChannelTestList)
               {
                  entry++;
                  if(test.Channel == channel)
                  {
                     break;
                  }
               }
               // Example: with 5 channels and this one third, 5 − 3 + 1 = 3 cycles of
               // CycleChannelsTimeout remain; the start stays at timerStart.
               DateTime progressTimeout = DateTime.Now + TimeSpan.FromMilliseconds((channelParams.ChannelTestList.Count - entry + 1) * model.CycleChannelsTimeout);
               InitializeProgress(timerStart, progressTimeout);
               return new Reconnecting(channelParams, true);
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
   }

}

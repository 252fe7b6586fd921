/*
 * First step of a thorough analysis: model.ThoroughAnalysisInitialize runs with the
 * ThoroughAnalysisParams. Initialized starts the reconnect cycle that visits the channels to test.
 * Failed ends the analysis with ChannelCouldNotBeChanged.
 */
using System;
using System.Threading;

namespace TelviFen.ThoroughAnalysis
{
   public class Initializing : ThoroughAnalysisBase
   {
      public Initializing(ThoroughAnalysisParams thoroughAnalysisParams) : base(thoroughAnalysisParams)
      { 
         StartThread(new ParameterizedThreadStart(model.ThoroughAnalysisInitialize));
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.Initialized:
            {
               // Allows one CycleChannelsTimeout per channel plus one extra; 4 channels at 30000
               // ms give 150000 ms.
               DateTime progressTimeout = DateTime.Now + TimeSpan.FromMilliseconds((channelParams.ChannelTestList.Count + 1) * model.CycleChannelsTimeout);
               InitializeProgress(DateTime.Now, progressTimeout);
               Status = GetString("TestingChannels");
               // Sets the starting point from which UpdateFailedTests counts missed reconnect
               // cycles.
               lastConnection = DateTime.Now;
               return new Reconnecting(channelParams, true);
            }
            case StateEvent.Failed:
            {
               Status = GetString("UnableToStartTestingChannels");
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
               return base.SetEvent(StateEvent.Failed, new object[] {});
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
   }
}

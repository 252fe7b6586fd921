/*
 * Holds what the main window binds to and moves work between threads. The constructor must run on
 * the user interface's thread, because it captures that context for AppTools.Dispatch and
 * registers this model with the channel state machine. Start launches two timers whose callbacks
 * run on pool threads: one scans the selected adapter's networks, and one clears the device list
 * after idle time; their results reach bound objects only through Dispatch. Channel commands call
 * Run, which signals the state machine. The step methods below each talk to the access point
 * through Server and report their outcome back through Step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Windows.Input;
using Inssider;
using UpdateService;
using ZalrevelConnectionLib;

namespace TelviFen
{
   /// <summary>A Wi-Fi adapter of this computer as the adapter list shows it.</summary>
   public class AdapterData
   {
      public AdapterData(WifiAdapter adapter)
      {
         Adapter = adapter;
      }

      public WifiAdapter Adapter { get; private set; }
      public string Name => Adapter.Name;
      public string SignalStrengthPercentText => NetworkTools.GetSignalQualityFromDbm(Adapter.SignalDbm) + " %";
      public string SignalStrengthDBMText => Adapter.SignalDbm + " dBm";
   }

   /// <summary>
   /// The program's model: the adapters, the devices found through their alive announcements and measured,
   /// the visible networks, and the channel operations, which go to the update service of the access point
   /// at the adapter's gateway over remoting and are run by the channel state machine.
   /// </summary>
   public class MainViewModel : INotifyPropertyChanged, IDisposable
   {
      /// <summary>
      /// These are the names of the quality measurements; QualityChanged matches a measurement's
      /// name against these enum names as text.
      /// </summary>
      public enum QualityTestsType { TypeCheck, Ping, LargePing, Transfer }

      private readonly QualityModel qualityModel = new QualityModel();
      private readonly DeviceModel deviceModel;
      private AliveModel aliveModel;
      private Timer scanTimer;
      private Timer idleTimer;
      /// <summary>
      /// Set once the adapter has reconnected, after which Scan never tries again.
      /// </summary>
      private bool connected;
      private AdapterData selectedAdapter;
      private bool showDbm;
      private string channelText = "";
      private string result = "";

      public event PropertyChangedEventHandler PropertyChanged;
      public event Action<bool> SetWaitCursorEvent;
      public event EventHandler ResetNowEvent;

      /// <summary>Raised when the user asks for the networks window, with the model it shows.</summary>
      public event Action<NetworksViewModel> NetworksWindowRequested;

      public MainViewModel()
      {
         // This must come first, because every later Dispatch uses this context; null (no context,
         // as in tests) makes Dispatch run actions inline.
         AppTools.Context = SynchronizationContext.Current;
         // The model is a static of the state machine, so only the most recently built model
         // receives its calls.
         ChannelStateBase.model = this;
         ChannelStateBase.StatusChanged += text => OnPropertyChanged("ChannelStatus");
         deviceModel = new DeviceModel(qualityModel);
         qualityModel.QualityChanged += QualityChanged;
         AdapterList = WifiAdapter.All().Select(a => new AdapterData(a)).ToList();
         SetChannelCommand = new RelayCommand(p => DoSetChannel());
         // The lambda reads the channel and gateway when the command runs, not when it is built.
         QuickAnalysisCommand = new RelayCommand(p => Run(StateEvent.DoQuickAnalysis, new OptimizeChannelParams(OnChannelDone, CurrentChannel, Gateway)));
         ThoroughAnalysisCommand = new RelayCommand(p => DoThoroughAnalysis());
         CancelCommand = new RelayCommand(p => ChannelStateBase.Signal(StateEvent.Cancel));
         ShowNetworksCommand = new RelayCommand(p => ShowNetworks());
      }

      /// <summary>
      /// Both values are in milliseconds and are sent to the access point: how long a new channel
      /// waits for confirmation, and how long each channel is visited during a thorough analysis.
      /// </summary>
      public double FallbackTimeout => Tools.GetAppSettingOrDefault("FallbackTimeout", 20000.0);
      public double CycleChannelsTimeout => Tools.GetAppSettingOrDefault("CycleChannelsTimeout", 10000.0);

      public IList<AdapterData> AdapterList { get; private set; }
      public ReadOnlyObservableCollection<DeviceData> DeviceList => deviceModel.DeviceList;
      public NetworksViewModel Networks { get; private set; }

      public AdapterData SelectedAdapter
      {
         get { return selectedAdapter; }
         set
         {
            if (selectedAdapter == value)
               return;
            selectedAdapter = value;
            WifiAdapter adapter = value.Adapter;
            // Each new adapter gets its own networks model, built from its interface, current
            // channel and access point address, so the scan fills the model of the adapter now
            // selected.
            Networks = new NetworksViewModel(adapter.Interface, (int)adapter.Channel, adapter.Bssid);
            OnPropertyChanged("SelectedAdapter");
         }
      }

      public bool ShowDbm
      {
         get { return showDbm; }
         set { showDbm = value; OnPropertyChanged("ShowDbm"); }
      }

      /// <summary>The channel the user types for "Set channel".</summary>
      public string ChannelText
      {
         get { return channelText; }
         set { channelText = value; OnPropertyChanged("ChannelText"); }
      }

      /// <summary>
      /// Read from the state machine's static status; the handler hooked in the constructor raises
      /// the change for it.
      /// </summary>
      public string ChannelStatus => ChannelStateBase.Status;

      /// <summary>The outcome of the last channel operation.</summary>
      public string Result
      {
         get { return result; }
         private set { result = value; OnPropertyChanged("Result"); }
      }

      public ICommand SetChannelCommand { get; private set; }
      public ICommand QuickAnalysisCommand { get; private set; }
      public ICommand ThoroughAnalysisCommand { get; private set; }
      public ICommand CancelCommand { get; private set; }
      public ICommand ShowNetworksCommand { get; private set; }

      /// <summary>Starts finding devices in the network and scanning for Wi-Fi networks.</summary>
      public void Start()
      {
         aliveModel = new AliveModel("TelviFen", false, true);
         // Announcements arrive off the user interface's thread, so each one is added to the
         // device list through Dispatch.
         aliveModel.AliveReceived += alive => AppTools.Dispatch(() => deviceModel.AddConnection(alive));
         // Scans start at once and repeat every ApplicationScanInterval ms (default 5000). The
         // idle timer first fires only after a full interval.
         scanTimer = new Timer(state => Scan(), null, 0, Tools.GetAppSettingOrDefault("ApplicationScanInterval", 5000));
         idleTimer = new Timer(state => ResetNow(), null, IdleResetInterval, IdleResetInterval);
      }

      /// <summary>How long (ms) without a click or key press in the windows before the device list starts over.</summary>
      private static int IdleResetInterval => Tools.GetAppSettingOrDefault("ApplicationIdleResetInterval", 300000);

      public void Dispose()
      {
         // Each part may be null when Start was never called; the device connections are closed
         // either way.
         if (scanTimer != null)
            scanTimer.Dispose();
         if (idleTimer != null)
            idleTimer.Dispose();
         if (aliveModel != null)
            aliveModel.Stop();
         deviceModel.CloseConnections();
      }

      /// <summary>A click or key press in a window: the idle reset waits a whole interval again.</summary>
      public void NotifyUserAction()
      {
         // Moving both due time and period pushes the reset a full interval past this action; with
         // the default 300000 ms it comes five minutes after the last click.
         if (idleTimer != null)
            idleTimer.Change(IdleResetInterval, IdleResetInterval);
      }

      /// <summary>Nobody used the program for a while: the devices are found and measured anew.</summary>
      private void ResetNow()
      {
         // Runs on the idle timer's thread. Closing the connections and raising the event happen
         // on the user interface's thread, so listeners may touch bound objects.
         AppTools.Dispatch(() =>
         {
            deviceModel.CloseConnections();
            EventHandler handler = ResetNowEvent;
            if (handler != null)
               handler(this, EventArgs.Empty);
         });
      }

      private void Scan()
      {
         // Read once, so a selection change during a scan cannot mix two adapters' data.
         AdapterData adapter = selectedAdapter;
         if (adapter == null)
         {
            // Without a selection only the adapter list is refreshed, which updates the signal
            // texts.
            OnPropertyChanged("AdapterList");
            return;
         }
         if (!connected)
            connected = adapter.Adapter.Reconnect(DateTime.Now) != 0;
         uint channel = adapter.Adapter.Channel;
         // A channel of 0 is taken as no reading and leaves the networks model as it is.
         if (Networks.CompetingChannel != channel && channel != 0)
         {
            // the networks window shows this object: it lists the networks anew against the new channel
            AppTools.Dispatch(() =>
            {
               Networks.CompetingChannel = (int)channel;
               Networks.NetworksList.Clear();
            });
         }
         // The scan itself blocks this timer thread; only the update of the bound list is
         // dispatched.
         List<WirelessDetails> networks = Scanner.Scan(adapter.Adapter);
         AppTools.Dispatch(() => Networks.UpdateVisibleNetworks(adapter.Adapter.Interface, networks));
         // Raised from the timer thread so that the adapters' signal texts are read again.
         OnPropertyChanged("AdapterList");
      }

      public void UpdateNetworksWindowIfAny()
      {
         // Copies the dBm choice into the networks model; nothing happens before an adapter is
         // selected.
         if (Networks != null)
            Networks.ShowDbm = ShowDbm;
      }

      private void ShowNetworks()
      {
         Action<NetworksViewModel> handler = NetworksWindowRequested;
         // Nothing is shown before an adapter is selected, because until then there is no networks
         // model.
         if (handler != null && Networks != null)
            handler(Networks);
      }

      private void QualityChanged(IPAddress client, object quality, double performance, QualityModel.MeasurementType type, string name)
      {
         // The quality model calls this from its own thread. The device is looked up on the user
         // interface's thread, and results for an address no longer in the list, for example after
         // an idle reset, are dropped.
         AppTools.Dispatch(() =>
         {
            DeviceData device = deviceModel.FindDeviceData(client);
            if (device == null)
               return;
            QualityData data = new QualityData(quality, performance);
            // The measurement's name selects the property. TypeCheck carries a device type as its
            // quality, the others are wrapped together with their performance, and unknown names
            // change nothing.
            if (name == QualityTestsType.TypeCheck.ToString())
               device.Type = (DeviceType)quality;
            else if (name == QualityTestsType.Ping.ToString())
               device.PingQuality = data;
            else if (name == QualityTestsType.LargePing.ToString())
               device.LargePingQuality = data;
            else if (name == QualityTestsType.Transfer.ToString())
               device.TransferQuality = data;
         });
      }

      private void OnPropertyChanged(string name)
      {
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null)
            handler(this, new PropertyChangedEventArgs(name));
      }

      #region channel operations

      /// <summary>
      /// With no selection the first adapter is used, so these two need at least one adapter in the
      /// list.
      /// </summary>
      private IPAddress Gateway => (selectedAdapter ?? AdapterList[0]).Adapter.Gateway;

      private uint CurrentChannel => (selectedAdapter ?? AdapterList[0]).Adapter.Channel;

      /// <summary>The update service of the access point at the gateway, port from the setting RemotingPort.</summary>
      public static ServerObject Server(IPAddress gateway)
      {
         // The lock makes concurrent first calls register the client channel only once. A
         // TcpClientChannel built this way registers under the name tcp, which is the name the
         // check looks for.
         lock (typeof(MainViewModel))
         {
            if (ChannelServices.GetChannel("tcp") == null)
               ChannelServices.RegisterChannel(new TcpClientChannel(), false);
         }
         return (ServerObject)Activator.GetObject(typeof(ServerObject), "tcp://" + gateway + ":" + Tools.GetAppSettingOrDefault("RemotingPort", 8086) + "/UpdateService");
      }

      private void OnChannelDone(ChangeChannelDoneEventArgs e)
      {
         // A success reads like "Success: channel 6", while any other result shows only its name.
         // Either way the wait cursor ends.
         Result = e.Result == ChangeChannelResult.Success ? e.Result + ": channel " + e.Channel : e.Result.ToString();
         SetWaitCursor(false);
      }

      private void SetWaitCursor(bool wait)
      {
         Action<bool> handler = SetWaitCursorEvent;
         if (handler != null)
            handler(wait);
      }

      private void Run(StateEvent operation, ChannelParams args)
      {
         // The result is cleared and the wait cursor set before signalling, so OnChannelDone later
         // shows only this operation's outcome.
         Result = "";
         SetWaitCursor(true);
         ChannelStateBase.Signal(operation, args);
      }

      private void DoSetChannel()
      {
         uint channel;
         // Text that is not a whole number from 0 up, such as abc or -1, starts nothing and leaves
         // the cursor as it is.
         if (uint.TryParse(ChannelText, out channel))
            Run(StateEvent.DoSetChannel, new ChangeChannelParams(OnChannelDone, channel, CurrentChannel, Gateway));
         else
            Result = "Not a channel: " + ChannelText;
      }

      private void DoThoroughAnalysis()
      {
         try
         {
            // The legal channels are fetched synchronously before the operation is signalled. If
            // the access point cannot be reached, the failure happens here: the message is shown
            // and no analysis starts.
            Run(StateEvent.DoThoroughAnalysis, new ThoroughAnalysisParams(OnChannelDone, CurrentChannel, Gateway, Server(Gateway).GetLegalChannels(CurrentChannel)));
         }
         catch (Exception e)
         {
            Result = e.Message;
         }
      }

      /// <summary>Runs one step of an operation against the access point and signals its outcome.</summary>
      private static void Step(Func<object[]> step, StateEvent done)
      {
         object[] results;
         try
         {
            results = step();
         }
         catch (ThreadAbortException)
         {
            return;
         }
         catch (Exception e)
         {
            // Any other failure is logged and turned into a Failed event, so the state machine
            // never waits on a step that threw.
            Log.WriteLine("Channel operation failed: " + e.Message);
            ChannelStateBase.Signal(StateEvent.Failed);
            return;
         }
         // The step's results become the arguments of the done event.
         ChannelStateBase.Signal(done, results);
      }

      public void SetChannel(object args)
      {
         ChangeChannelParams p = (ChangeChannelParams)args;
         // The original channel doubles as the fallback: the access point returns to it unless the
         // change is confirmed within FallbackTimeout.
         Step(() => { Server(p.Gateway).SetChannel(p.NewChannel, p.OrgChannel, FallbackTimeout); return new object[0]; }, StateEvent.SetChannelDone);
      }

      public void ConfirmChannel(object channel)
      {
         // The gateway is read before the step runs, so the call goes to the access point selected
         // when the step started.
         IPAddress gateway = Gateway;
         Step(() => { Server(gateway).ConfirmChannelChange((uint)channel); return new object[0]; }, StateEvent.ChannelConfirmed);
      }

      public void GetChannel(object args)
      {
         IPAddress gateway = Gateway;
         // The channel the access point reports, or 0 when it has none, is passed on as the only
         // result.
         Step(() => new object[] { Server(gateway).GetChannel() }, StateEvent.GetChannelDone);
      }

      public void CancelChannel()
      {
         IPAddress gateway = Gateway;
         Step(() => { Server(gateway).CancelChannelOperations(); return new object[0]; }, StateEvent.Cancelled);
      }

      public void ThoroughAnalysisInitialize(object args)
      {
         ThoroughAnalysisParams p = (ThoroughAnalysisParams)args;
         // Only the channel numbers of the test list are sent. The access point visits them in
         // that order and then returns to its starting channel.
         Step(() => { Server(p.Gateway).CycleChannels(p.ChannelTestList.Select(t => t.Channel).ToArray(), CycleChannelsTimeout); return new object[0]; }, StateEvent.Initialized);
      }

      /// <summary>
      /// The adapter connects again (after a short wait for the access point to move when changeChannelDelay)
      /// and reports the channel it found; a deadline passed without a connection is a failure.
      /// </summary>
      public void AdapterReconnect(object args)
      {
         // Expects a deadline first and a flag second; the flag adds the ChangeChannelDelay wait
         // (default 500 ms) before reconnecting.
         object[] list = (object[])args;
         DateTime deadline = (DateTime)list[0];
         Step(() =>
         {
            if ((bool)list[1])
               Thread.Sleep(Tools.GetAppSettingOrDefault("ChangeChannelDelay", 500));
            uint channel = (selectedAdapter ?? AdapterList[0]).Adapter.Reconnect(deadline);
            // A reconnect that returns 0 is taken as no connection and becomes a Failed event
            // through Step.
            if (channel == 0)
               throw new TimeoutException("no connection before " + deadline);
            return new object[] { channel };
         }, StateEvent.Connected);
      }

      /// <summary>The speed of the link to the access point: the update service's quality echo, in Mbps.</summary>
      public void SpeedTest(object args)
      {
         IPAddress gateway = Gateway;
         Step(() =>
         {
            // The payload is ApplicationFileTransferSizeKB kilobytes (default 128), which is
            // 131072 bytes.
            byte[] payload = DataTools.CreateVerifiableBytes(Tools.GetAppSettingOrDefault("ApplicationFileTransferSizeKB", 128) * 1024);
            ServerObject server = Server(gateway);
            long start = 0, end = 0, frequency = 0;
            AppTools.QueryPerformanceFrequency(ref frequency);
            AppTools.QueryPerformanceCounter(ref start);
            server.QualityTestSend(payload);
            byte[] echo = server.QualityTestReceive();
            AppTools.QueryPerformanceCounter(ref end);
            // The floor of one microsecond keeps the division finite when both readings are equal.
            double seconds = Math.Max((double)(end - start) / frequency, 1e-6);
            // The payload crosses twice, out and back. For example, 131072 bytes give 2 × 8 ×
            // 131072 = 2097152 bits, so a round trip of 0.5 s gives about 4.19 Mbps. An echo that
            // differs from the payload reports 0.
            return new object[] { new ChannelData { Mbps = DataTools.Equals(echo, payload) ? 2 * 8 * payload.Length / seconds / 1e6 : 0 } };
         }, StateEvent.SpeedTestDone);
      }

      /// <summary>The legal channel with the fewest visible networks interfering; 0 when the current one has none.</summary>
      public uint GetBestChannel(OptimizeChannelParams args)
      {
         WifiAdapter adapter = (selectedAdapter ?? AdapterList[0]).Adapter;
         string accessPoint = new MacAddress(adapter.Bssid.GetAddressBytes()).ToString();
         // The adapter's own access point is removed by its address so that it does not count as
         // interference.
         List<WirelessDetails> networks = Scanner.Scan(adapter).Where(n => n.MacAddress.ToString() != accessPoint).ToList();
         Func<uint, int> interferers = channel => networks.Count(n => NetworkTools.AreChannelsInterfering((int)channel, (int)n.Channel));
         // No interferers on the current channel means nothing can be gained, and 0 leaves the
         // channel as it is.
         if (interferers(args.OrgChannel) == 0)
            return 0;
         uint[] legal;
         try
         {
            legal = Server(args.Gateway).GetLegalChannels(args.OrgChannel);
         }
         catch (Exception)
         {
            // Without the legal channels no choice is possible, so any failure of the call gives
            // 0.
            return 0;
         }
         // OrderBy is stable, so among equally crowded channels the first in the legal list wins.
         uint best = legal.OrderBy(interferers).First();
         // Only a strict improvement is returned. With 3 interferers on channel 6 and at best 1
         // elsewhere, the better channel is chosen; with 3 elsewhere too, the result is 0.
         return interferers(best) < interferers(args.OrgChannel) ? best : 0;
      }

      /// <summary>The tested channel with the highest speed; 0 when none was measured.</summary>
      public uint GetBestChannel(ThoroughAnalysisParams args)
      {
         // Untested channels and channels measured at 0 Mbps, such as after a failed echo, are
         // skipped; ties keep the earlier channel in the test list.
         ChannelData best = args.ChannelTestList.Where(t => t.IsTested && t.Mbps > 0).OrderByDescending(t => t.Mbps).FirstOrDefault();
         return best == null ? 0 : best.Channel;
      }

      #endregion
   }
}

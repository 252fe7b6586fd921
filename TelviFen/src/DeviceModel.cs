/*
 * Keeps the list of devices shown on screen, one per IP address, along with the connections and
 * quality measurements behind them. Adding a device first puts it in the list through UniqueAdd
 * and then asks the connection manager to connect asynchronously. The callback runs on the UI
 * thread. It either registers ping, type check and transfer measurements with the shared
 * QualityModel or, for discovered devices, drops the entry again. Every read or change of the
 * device list happens under a lock on the list itself, and removing or clearing devices also
 * updates the quality model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalrevelConnectionLib;
using System.Net;
using System.Collections.ObjectModel;

namespace TelviFen
{
    public class DeviceModel
    {
        /// <summary>
        /// Each read wraps the same inner collection in a new read-only wrapper, so callers see
        /// later additions and removals but cannot change the list.
        /// </summary>
        public ReadOnlyObservableCollection<DeviceData> DeviceList
        {
            get
            {
                return new ReadOnlyObservableCollection<DeviceData>(this.deviceList);
            }
        }
		/// <summary>
		/// Entries added through UniqueAdd are unique by IP address. This collection is also the
		/// lock object for every access to it in this class.
		/// </summary>
		ObservableCollection<DeviceData> deviceList = new ObservableCollection<DeviceData>();

        ConnectionServiceClientManager connectionManager = new ConnectionServiceClientManager();

        QualityModel qualityModel;

        public DeviceModel(QualityModel qualityModel)
        {
            this.qualityModel = qualityModel;
        }

        /// <summary>
        /// Linear search by address under the list lock. Null entries are skipped, and null is
        /// returned when no entry matches.
        /// </summary>
        public DeviceData FindDeviceData(IPAddress address)
        {
            lock (deviceList)
            {
                foreach (DeviceData d in deviceList)
                {
                    if (d != null)
                    {
                        if (d.IPEndPoint.Address.Equals(address))
                        {
                            return d;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Closes the manager's connections first, then empties the quality model and the device
        /// list through ClearConnections.
        /// </summary>
        public void CloseConnections()
        {
            connectionManager.Close();
            ClearConnections();
        }

        public void ClearConnections()
        {
            qualityModel.Clear();

            lock (deviceList)
            {
                deviceList.Clear();
            }
        }

        /// <summary>
        /// The list entry and its measurements are removed only when the manager actually held a
        /// connection for the address; an unknown address leaves everything unchanged.
        /// </summary>
        public void RemoveConnection(IPAddress address)
        {
            ConnectionServiceClient connection = connectionManager.Remove(address);
            if (connection != null)
            {
                DeviceData data = FindDeviceData(address);
                if (data != null)
                {
                    lock (deviceList)
                    {
                        deviceList.Remove(data);
                    }
                }

                qualityModel.RemoveMeasurement(connection);
            }
        }

        private void AddTypeCheckMeasurements(ConnectionServiceClient connection)
        {
            // NB if timeout is zero, the type check is disabled:
            int timeOut = Tools.GetAppSettingOrDefault("ApplicationTypeCheckInterval", 5000);

            // A configured value of zero or less registers no type check measurement. Otherwise
            // the value, 5000 by default, is passed as the last argument.
            if (timeOut > 0)
            {
                qualityModel.AddMeasurement(
                    connection, 
                    QualityModel.MeasurementType.TypeCheck, 
                    MainViewModel.QualityTestsType.TypeCheck.ToString(), 
                    0, 
                    timeOut
                );
            }
        }

        private void AddPingMeasurements(ConnectionServiceClient connection)
        {
            // NB if the ping timeOut is zero, the ping test is disabled:
            int timeOut = Tools.GetAppSettingOrDefault("ApplicationPingInterval", 2000);

            if (timeOut > 0)
            {
                qualityModel.AddMeasurement(
                    connection, 
                    QualityModel.MeasurementType.Ping, 
                    MainViewModel.QualityTestsType.Ping.ToString(), 
                    1, 
                    timeOut
                );
            }

            // The large ping is controlled separately from the plain ping, so either can be turned
            // off alone. With the default 15 KB, the size argument is 15 * 1024 = 15360.
            timeOut = Tools.GetAppSettingOrDefault("ApplicationLargePingInterval", 4000);
            int sizeKB = Tools.GetAppSettingOrDefault("ApplicationLargePingSizeKB", 15);

            if (timeOut > 0)
            {
                qualityModel.AddMeasurement(
                    connection, 
                    QualityModel.MeasurementType.Ping, 
                    MainViewModel.QualityTestsType.LargePing.ToString(), 
                    sizeKB * 1024, 
                    timeOut
                );
            }
        }

		private void AddTransferMeasurements(ConnectionServiceClient connection)
		{
			// NB if the timeOut is zero, the measurement test is disabled:
			int timeOut = Tools.GetAppSettingOrDefault("ApplicationFileTransferInterval", 6000);

			// With the default 128 KB, the size argument passed below is 128 * 1024 = 131072.
			int sizeKB = Tools.GetAppSettingOrDefault("ApplicationFileTransferSizeKB", 128);

			if (timeOut > 0)
			{
				qualityModel.AddMeasurement(
					connection,
					QualityModel.MeasurementType.Transfer,
					MainViewModel.QualityTestsType.Transfer.ToString(),
					sizeKB * 1024,
					timeOut
				);
			}
		}

        /// <summary>
        /// The check and the insert happen under one lock, so two callers adding the same address
        /// cannot both succeed. Returns false when the address is already listed.
        /// </summary>
        bool UniqueAdd(DeviceData newDevice)
        {
            lock (deviceList)
            {
                foreach (DeviceData d in deviceList)
                {
                    if (d.IPEndPoint.Address.Equals(newDevice.IPEndPoint.Address))
                    {
                        return false;
                    }
                }

                deviceList.Add(newDevice);
                return true;
            }
        }

        /// <summary>
        /// Used for discovered devices. A device already listed, or already known to the connection
        /// manager, is ignored.
        /// </summary>
        public void AddConnection(AliveData aliveData)
        {
			DeviceData data = new DeviceData(aliveData);
            if (!UniqueAdd(data))
            {
                return;
            }

            // Returning here leaves the new list entry in place without starting a second
            // connection for the address.
            if (connectionManager.Contains(data.IPEndPoint.Address))
            {
                return;
            }

            connectionManager.AddAsync(data.IPEndPoint.Address, delegate(ConnectionServiceClient connection)
            {
                AppTools.Dispatch(() =>
                {
                    // Measurements are added only after the connection succeeds. A null connection
                    // means it failed, and the entry added above is taken out again so it does not
                    // stay listed.
                    if (connection != null)
                    {
                        AddPingMeasurements(connection);
                        AddTypeCheckMeasurements(connection);
						AddTransferMeasurements(connection);
                    }
                    else
                    {
                        lock (deviceList)
                        {
                            deviceList.Remove(data);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Manual additions skip the connection manager Contains check that AddConnection makes
        /// before connecting.
        /// </summary>
        public void AddDeviceManually(AliveData aliveData)
        {
            DeviceData newDevice = new DeviceData(aliveData);
            // UniqueAdd checks and adds under one lock, so a discovery report for the same address
            // cannot list it twice.
            if (!UniqueAdd(newDevice))
            {
                return;
            }

            connectionManager.AddAsync(newDevice.IPEndPoint.Address, delegate(ConnectionServiceClient connection)
            {
                // As in AddConnection, the callback is marshalled to the UI thread because it
                // changes collections shown on screen.
                AppTools.Dispatch(() =>
                {
                    if (connection != null)
                    {
                        AddPingMeasurements(connection);
                        AddTypeCheckMeasurements(connection);
						AddTransferMeasurements(connection);
                    }
                    else
                    {
                        // Unlike AddConnection, a failed connection keeps the manually added
                        // device. A new client for its address is created here and given ping and
                        // type check measurements, but no transfer measurement.
                        connection = new ConnectionServiceClient(newDevice.IPEndPoint.Address);
                        AddPingMeasurements(connection);
                        AddTypeCheckMeasurements(connection);
                    }
                });
            });
        }
    }
}

/*
 * Wraps one device's AliveData record together with its latest ping, large-ping and transfer
 * results, a running QualityStat for each, and its DeviceType, raising PropertyChanged so bound
 * views refresh. Each quality setter stores the new result, announces it, passes it to the
 * matching stat, and then announces that stat as well.
 */
using System;
using Inssider;
using ZalrevelConnectionLib;
using System.Net;
using System.ComponentModel;

namespace TelviFen
{
		public class DeviceData : INotifyPropertyChanged
	{
		/// <summary>
		/// HostName and IPEndPoint read and write straight through this object, so it must be
		/// non-null; the constructor does not check it.
		/// </summary>
		AliveData aliveData;
		QualityData pingQualityData;
		QualityData largePingQualityData;
		QualityData transferQualityData;

		QualityStat pingStat;
		QualityStat largePingStat;
		QualityStat transferStat;
		DeviceType deviceType;

		public DeviceData(AliveData aliveData)
		{
			this.aliveData = aliveData;
			this.pingQualityData = null;
			this.largePingQualityData = null;
			this.transferQualityData = null;
			// Stats start as fresh objects while the quality values start null, so a view can bind
			// to the stat properties before any result arrives.
			this.pingStat = new QualityStat();
			this.largePingStat = new QualityStat();
			this.transferStat = new QualityStat();
		}

		public string HostName 
		{ 
			get
			{
				return aliveData.HostName;
			}
			set
			{
				aliveData.HostName = value;
				OnPropertyChanged("HostName");
			}
		}

		public DeviceType Type
		{
			get
			{
				return this.deviceType;
			}

			set
			{
				this.deviceType = value;
				OnPropertyChanged("Type");
			}
		}

		public IPEndPoint IPEndPoint 
		{ 
			get
			{
				return aliveData.IPEndPoint;
			}
			set
			{
				aliveData.IPEndPoint = value;
				OnPropertyChanged("IPEndPoint");
			}
		}

		public QualityData PingQuality
		{
			get
			{
				return pingQualityData;
			}
			set
			{
				pingQualityData = value;
				OnPropertyChanged("PingQuality");
				// The "PingQuality" notification fires before Add, so a handler that reads
				// PingStat in response to it sees the stat without this value; the "PingStat"
				// notification comes after the Add.
				pingStat.Add(value);
				OnPropertyChanged("PingStat");
			}
		}

		public QualityData LargePingQuality
		{
			get
			{
				return largePingQualityData;
			}
			set
			{
				largePingQualityData = value;
				OnPropertyChanged("LargePingQuality");
				largePingStat.Add(value);
				OnPropertyChanged("LargePingStat");
			}
		}

		public QualityData TransferQuality
		{
			get
			{
				return transferQualityData;
			}
			set
			{
				transferQualityData = value;
				OnPropertyChanged("TransferQuality");
				transferStat.Add(value);
				OnPropertyChanged("TransferStat");
			}
		}

		public QualityStat PingStat
		{
			get
			{
				return this.pingStat;
			}

			set
			{
				// Replacing the stat drops whatever had been accumulated, and later PingQuality
				// sets add into the new object instead.
				pingStat = value;
				OnPropertyChanged("PingStat");
			}
		}

		public QualityStat LargePingStat
		{
			get
			{
				return this.largePingStat;
			}

			set
			{
				largePingStat = value;
				OnPropertyChanged("LargePingStat");
			}
		}

		public QualityStat TransferStat
		{
			get
			{
				return this.transferStat;
			}

			set
			{
				transferStat = value;
				OnPropertyChanged("TransferStat");
			}
		}



		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local keeps an unsubscribe between the null check and the
			// call from invoking a null delegate.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

}

// Stand-in for the sound devices that the voice-conference program drives through WaveLib.MixerLib: two
// devices, the mixer (speaker and microphone volumes and mute), the microphone (frames of 16-bit PCM at
// 8 kHz taken from the WAV file of the setting MicrophoneWav, or silence), the speakers (they measure the
// level of what they are given, on their device) and the WAV player (it plays a file for the file's
// length, and tells on which device and pan). No sound is made.
using System;
using System.IO;
using System.Threading;

namespace WaveLib.MixerLib
{
    public class AudioDevice
    {
        public static readonly AudioDevice[] All = { new AudioDevice { Name = "Sound card (stand-in)" }, new AudioDevice { Name = "Headset (stand-in)" } };

        public string Name { get; set; }

        public override string ToString() { return Name; }
    }

    public class Speaker
    {
        private uint volume = 80;

        public AudioDevice Device = AudioDevice.All[0];
        public bool IsMuted { get; private set; }
        public void GetMasterSpeakerVolume(ref uint vol) { vol = volume; }
        public void SetMasterSpeakerVolume(uint vol) { volume = Math.Min(vol, 100u); }
        public void MuteSpeaker() { IsMuted = true; }
        public void UnMuteSpeaker() { IsMuted = false; }

        /// <summary>The level (0-100) at which the frame would sound: its RMS, scaled by the volume and mute.</summary>
        public int Play(short[] frame, float channelVolume)
        {
            return IsMuted ? 0 : (int)(Level(frame) * volume / 100 * channelVolume);
        }

        public static int Level(short[] frame)
        {
            double sum = 0;
            foreach (short sample in frame)
                sum += (double)sample * sample;
            return frame.Length == 0 ? 0 : (int)Math.Min(100, Math.Sqrt(sum / frame.Length) * 100 / 8192);
        }
    }

    public class MicPhone
    {
        public const int FrameSamples = 160; // 20 ms at 8 kHz
        private uint volume = 80;
        private short[] samples;
        private int position;

        public AudioDevice Device = AudioDevice.All[0];
        public bool isMicMuted { get; private set; }
        public void MuteMic() { isMicMuted = true; }
        public void UnMuteMic() { isMicMuted = false; }
        public void GetMicVol(ref uint vol) { vol = volume; }
        public void SetMicVolume(uint vol) { volume = Math.Min(vol, 100u); }

        /// <summary>The microphone hears the WAV file (16-bit PCM, looping), or silence when there is none.</summary>
        public MicPhone(string wavFile)
        {
            samples = wavFile != null && File.Exists(wavFile) ? WavePlayer.ReadSamples(wavFile) : new short[0];
        }

        public short[] ReadFrame()
        {
            short[] frame = new short[FrameSamples];
            if (isMicMuted || samples.Length == 0)
                return frame;
            for (int i = 0; i < frame.Length; i++)
            {
                frame[i] = (short)(samples[position] * volume / 100);
                position = (position + 1) % samples.Length;
            }
            return frame;
        }
    }

    public class DevicePan
    {
        public enum Pan { LEFT, CENTER, RIGHT }

        public Pan Value = Pan.CENTER;

        public string PanString
        {
            get { return Value.ToString(); }
            set { Value = (Pan)Enum.Parse(typeof(Pan), value, true); }
        }
    }

    /// <summary>
    /// Plays a WAV file for the file's length, on the device (or, for the panned channel, on the route device at
    /// the pan), then says it has finished.
    /// </summary>
    public class WavePlayer
    {
        private Timer timer;
        private DateTime end;
        private TimeSpan left;

        public AudioDevice Device = AudioDevice.All[0];
        public AudioDevice RouteDevice = AudioDevice.All[0];
        public DevicePan Pan = new DevicePan();
        /// <summary>The last file played and where it went.</summary>
        public string Output { get; private set; }

        public event Action Finished;

        public void PlayAudioFile(string file, VoiceConf.AudioPlayerChannel channel, ref long cookie)
        {
            TimeSpan length = Duration(file);
            StopAudioPlayer();
            Output = Path.GetFileName(file) + " on " + (channel == VoiceConf.AudioPlayerChannel.DEVICE_PAN_CHANNEL ? RouteDevice + ", pan " + Pan.PanString : Device.ToString());
            cookie = DateTime.Now.Ticks;
            Start(length);
        }

        private void Start(TimeSpan length)
        {
            end = DateTime.Now + length;
            timer = new Timer(state =>
            {
                StopAudioPlayer();
                Action handler = Finished;
                if (handler != null)
                    handler();
            }, null, length, Timeout.InfiniteTimeSpan);
        }

        public void StopAudioPlayer()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
            left = TimeSpan.Zero;
        }

        /// <summary>Pauses; a second pause goes on from where it stopped.</summary>
        public void PauseAudioPlayer()
        {
            if (timer != null)
            {
                TimeSpan remaining = end - DateTime.Now;
                StopAudioPlayer();
                left = remaining;
            }
            else if (left > TimeSpan.Zero)
            {
                Start(left);
            }
        }

        private static BinaryReader OpenData(string file, out int byteRate, out int dataLength)
        {
            BinaryReader reader = new BinaryReader(File.OpenRead(file));
            if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                throw new InvalidDataException(file + " is not a WAV file");
            byteRate = 0;
            while (true)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadInt32();
                    reader.ReadBytes(size - 12);
                }
                else if (chunk == "data")
                {
                    dataLength = size;
                    return reader;
                }
                else
                    reader.ReadBytes(size);
            }
        }

        public static TimeSpan Duration(string file)
        {
            int byteRate, dataLength;
            using (OpenData(file, out byteRate, out dataLength))
                return TimeSpan.FromSeconds((double)dataLength / byteRate);
        }

        public static short[] ReadSamples(string file)
        {
            int byteRate, dataLength;
            using (BinaryReader reader = OpenData(file, out byteRate, out dataLength))
            {
                short[] samples = new short[dataLength / 2];
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = reader.ReadInt16();
                return samples;
            }
        }
    }
}

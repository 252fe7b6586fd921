using System;
using System.Windows.Forms;

namespace MyVoiceConfTest
{
    static class Program
    {
        /// <summary>Arguments "key=value" override the settings of the app.config (e.g. a second instance's name and port).</summary>
        [STAThread]
        static void Main(string[] args)
        {
            VoiceConf.ConfigManager.SetOverrides(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            VoiceConf.KeyboardListener.Start();
            Application.Run(new VoiceConferenceForm());
        }
    }
}

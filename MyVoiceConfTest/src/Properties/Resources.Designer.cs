namespace MyVoiceConfTest.Properties
{
    /// <summary>The program's icons, images (blank placeholders) and texts, from Properties/Resources.resx.</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MyVoiceConfTest.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon manikinOnline => (global::System.Drawing.Icon)ResourceManager.GetObject("manikinOnline");
        internal static global::System.Drawing.Icon iconManikinOffline => (global::System.Drawing.Icon)ResourceManager.GetObject("iconManikinOffline");
        internal static global::System.Drawing.Icon instructorOnline => (global::System.Drawing.Icon)ResourceManager.GetObject("instructorOnline");
        internal static global::System.Drawing.Icon instructorOffline => (global::System.Drawing.Icon)ResourceManager.GetObject("instructorOffline");
        internal static global::System.Drawing.Bitmap button_ON => (global::System.Drawing.Bitmap)ResourceManager.GetObject("button_ON");
        internal static global::System.Drawing.Bitmap button_OFF => (global::System.Drawing.Bitmap)ResourceManager.GetObject("button_OFF");
        internal static global::System.Drawing.Bitmap backgroundManikinChannel => (global::System.Drawing.Bitmap)ResourceManager.GetObject("backgroundManikinChannel");
        internal static global::System.Drawing.Bitmap icon_headset => (global::System.Drawing.Bitmap)ResourceManager.GetObject("icon_headset");
        internal static global::System.Drawing.Bitmap icon_mic => (global::System.Drawing.Bitmap)ResourceManager.GetObject("icon_mic");
        internal static string LabelRemote => ResourceManager.GetString("LabelRemote");
        internal static string LabelWith1stGenLinkBox => ResourceManager.GetString("LabelWith1stGenLinkBox");
        internal static string LabelWithSimPadLinkBox => ResourceManager.GetString("LabelWithSimPadLinkBox");
        internal static string Manikin => ResourceManager.GetString("Manikin");
    }
}

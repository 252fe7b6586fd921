// Stand-in for the About box of the product's shared resources library (LanviviaCommonResources), a
// window of another product library that is not here: a plain window with the program's name and
// version and the address of the legal information it is given.
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LanviviaCommonResources
{
    public static class AboutView
    {
        public static void ShowWindow(string legalInfoUri, object owner, object extra)
        {
            Form about = new Form { Text = "About", ClientSize = new Size(360, 120), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog };
            AssemblyName program = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            about.Controls.Add(new Label { Name = "aboutText", Text = program.Name + " " + program.Version + "\n\nLegal information: " + legalInfoUri, Dock = DockStyle.Fill, Padding = new Padding(12) });
            about.Show();
        }
    }
}

/*
 * Lets images open help and shows message windows that do not block. EnableHelp attaches a click
 * handler. ShowHelp finds the simulator's install directory in the registry, checks that the
 * player and the help file exist, then starts the player, keeping at most one help process in
 * helpProcess. Any problem reaches the user as one message box. MessageWindow builds a small text
 * window in code and keeps only one open per id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace TelviFen
{
   public static partial class AppTools
   {
      /// <summary>
      /// The help player started last; CloseHelp ends it.
      /// </summary>
      private static Process helpProcess;

      /// <summary>A click on the image opens the help file (at the topic) in the player of the simulator's installation.</summary>
      public static void EnableHelp(Window window, Image image, string helpFile, string topic = null)
      {
         image.Cursor = Cursors.Hand;
         // Each call adds another handler, so call it once per image.
         image.MouseLeftButtonUp += (sender, e) => ShowHelp(window, helpFile, topic);
      }

      private static void ShowHelp(Window window, string helpFile, string topic)
      {
         string message = null;
         // The key is disposed before any message box is shown.
         using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zalrevel Medical\SimMan3G"))
         {
            string installDir = key == null ? null : key.GetValue("InstallDir") as string;
            string player = installDir == null ? null : Path.Combine(installDir, "SwfPlayer.exe");
            string file = installDir == null ? null : Path.Combine(installDir, "Documentation", helpFile);
            // The checks run in order and the first one that fails chooses the message: missing
            // key, missing install directory, missing player, missing help file.
            if (key == null)
               message = Properties.Resources.SimMan3GNotInstalledCannotFindHelpFile;
            else if (installDir == null)
               message = Properties.Resources.SimMan3GRegistryKeyDoesNotContainAnInstallDirValue;
            else if (!File.Exists(player))
               message = Properties.Resources.UnableToFindSwfPlayerInTheSimMan3GInstallDirectory;
            else if (!File.Exists(file))
               message = String.Format(Properties.Resources.UnableToFindTheHelpFileInTHeSimMan3GDocumentationDirectory1, helpFile);
            else
            {
               try
               {
                  // Ending the previous player first keeps a single help instance open.
                  CloseHelp();
                  // The quotes keep a path with spaces as one argument, and the topic follows
                  // after a space. Example: file C:\Sim\Documentation\a with topic t1 gives
                  // "C:\Sim\Documentation\a" t1.
                  helpProcess = Process.Start(player, "\"" + file + "\"" + (topic == null ? "" : " " + topic));
               }
               catch (Exception e)
               {
                  // A start that fails becomes the message, with the exception text appended.
                  message = Properties.Resources.UnableToOpenHelp + " " + e.Message;
               }
            }
         }
         // Owned by the calling window, so it appears above that window.
         if (message != null)
            MessageBox.Show(window, message, Properties.Resources.ProgramName);
      }

      public static void CloseHelp()
      {
         if (helpProcess != null && !helpProcess.HasExited)
            helpProcess.Kill();
         // Cleared even when the process had already exited.
         helpProcess = null;
      }
   }

   /// <summary>A window with a message that does not block its owner; one window per id.</summary>
   public class MessageWindow : Window
   {
      public static void ShowNonModal(string id, string title, string text)
      {
         // Matches on Tag compared as a string value; an open window with the same id is brought
         // to the front instead of opening a second one.
         foreach (Window window in Application.Current.Windows)
         {
            if (window is MessageWindow && (string)window.Tag == id)
            {
               window.Activate();
               return;
            }
         }
         Button ok = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
         StackPanel panel = new StackPanel { Margin = new Thickness(12) };
         panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 });
         panel.Children.Add(ok);
         // Owned by the main window so it stays above it; Show instead of ShowDialog leaves the
         // owner usable.
         MessageWindow message = new MessageWindow { Tag = id, Title = title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Owner = Application.Current.MainWindow };
         // IsDefault makes Enter act like this click.
         ok.Click += (sender, e) => message.Close();
         message.Show();
      }
   }
}

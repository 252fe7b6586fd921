/*
 * Static helpers that run ewfmgr.exe on drive C: to query or change the Enhanced Write Filter, and
 * report success by searching its output for a fixed status line. Each call creates a new Process
 * in the shared m_EwfMgr field, reads all standard output before waiting for exit, and disposes
 * the process in finally. Any exception is printed to the console and becomes false, and so does
 * output that lacks the expected text.
 */
using System;
using System.Diagnostics;

namespace UpdateService
{
    static class EwfWrapper
    {
        /// <summary>
        /// Holds only the process of the call in progress; each method assigns a new one and
        /// disposes it before returning.
        /// </summary>
        private static Process m_EwfMgr;

        public static bool AreEwfActive
        {
            get
            {
                // ewfmgr.exe C: om EWF's är aktiva
                try
                {
                    m_EwfMgr = new Process();
                    m_EwfMgr.StartInfo.FileName = "ewfmgr.exe";
                    m_EwfMgr.StartInfo.Arguments = "c:";
                    m_EwfMgr.StartInfo.UseShellExecute = false;
                    m_EwfMgr.StartInfo.RedirectStandardOutput = true;
                    m_EwfMgr.Start();

                    // Reading the redirected output to its end before WaitForExit keeps ewfmgr
                    // from blocking on a full output pipe.
                    string output = m_EwfMgr.StandardOutput.ReadToEnd();

                    // The match needs the exact spacing of ewfmgr's status table; with different
                    // spacing this returns false even when the filter is on.
                    if (output.Contains("State           ENABLED"))
                    {
                        m_EwfMgr.WaitForExit();
                        return true;
                    }
                    
                    m_EwfMgr.WaitForExit();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
                finally
                {
                    m_EwfMgr.Dispose();
                }
                return false;
            }
        }

        /// <summary>
        /// True only when ewfmgr's output shows COMMIT as the boot command.
        /// </summary>
        public static bool setCommitFlag()
        {
            try
            {
                m_EwfMgr = new Process();
                m_EwfMgr.StartInfo.FileName = "ewfmgr.exe";
                m_EwfMgr.StartInfo.Arguments = "c: -commit";
                m_EwfMgr.StartInfo.UseShellExecute = false;
                m_EwfMgr.StartInfo.RedirectStandardOutput = true;
                m_EwfMgr.Start();

                string output = m_EwfMgr.StandardOutput.ReadToEnd();

                if (output.Contains("Boot Command    COMMIT"))
                {
                    m_EwfMgr.WaitForExit();
                    return true;
                }

                m_EwfMgr.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                m_EwfMgr.Dispose();
            }
            return false;
        }

        /// <summary>
        /// True only when the output shows the boot command DISABLE.
        /// </summary>
        public static bool disableEWF()
        {
            try
            {
                m_EwfMgr = new Process();
                m_EwfMgr.StartInfo.FileName = "ewfmgr.exe";
                m_EwfMgr.StartInfo.Arguments = "c: -DISABLE";
                m_EwfMgr.StartInfo.UseShellExecute = false;
                m_EwfMgr.StartInfo.RedirectStandardOutput = true;
                m_EwfMgr.Start();

                string output = m_EwfMgr.StandardOutput.ReadToEnd();

                if (output.Contains("Boot Command    DISABLE"))
                {
                    m_EwfMgr.WaitForExit();
                    return true;
                }

                m_EwfMgr.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                m_EwfMgr.Dispose();
            }
            return false;
        }

        /// <summary>
        /// True only when the output shows the boot command ENABLE.
        /// </summary>
        public static bool enableEWF()
        {
            try
            {
                m_EwfMgr = new Process();
                m_EwfMgr.StartInfo.FileName = "ewfmgr.exe";
                m_EwfMgr.StartInfo.Arguments = "c: -ENABLE";
                m_EwfMgr.StartInfo.UseShellExecute = false;
                m_EwfMgr.StartInfo.RedirectStandardOutput = true;
                m_EwfMgr.Start();

                string output = m_EwfMgr.StandardOutput.ReadToEnd();

                if (output.Contains("Boot Command    ENABLE"))
                {
                    m_EwfMgr.WaitForExit();
                    return true;
                }
                
                m_EwfMgr.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                m_EwfMgr.Dispose();
            }
            return false;
        }

        /// <summary>
        /// True only when the output contains Boot Command followed by DISABLED with this exact
        /// spacing.
        /// </summary>
        public static bool commitAndDisableEWF()
        {
            try
            {
                m_EwfMgr = new Process();
                m_EwfMgr.StartInfo.FileName = "ewfmgr.exe";
                m_EwfMgr.StartInfo.Arguments = "c: -COMMITANDDISABLE";
                m_EwfMgr.StartInfo.UseShellExecute = false;
                m_EwfMgr.StartInfo.RedirectStandardOutput = true;
                m_EwfMgr.Start();

                string output = m_EwfMgr.StandardOutput.ReadToEnd();

                if (output.Contains("Boot Command    DISABLED"))
                {
                    m_EwfMgr.WaitForExit();
                    return true;
                }
                
                m_EwfMgr.WaitForExit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                m_EwfMgr.Dispose();
            }
            return false;
        }
    }
}

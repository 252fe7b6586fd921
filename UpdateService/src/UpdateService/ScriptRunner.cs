using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;
using System.Management;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace UpdateService
{
    static class ScriptRunner
    {
        private static SymmetricAlgorithm GetAlgorithm()
        {
            SymmetricAlgorithm algorithm = Rijndael.Create();

            Rfc2898DeriveBytes rdb = new Rfc2898DeriveBytes(
                        "SCRIPT_PASSPHRASE_PLACEHOLDER", new byte[] {
  0,   1,   2,   3,   4,   5,   6,   7,   8,   9,  10,  11,  12,  13,  14 });

            algorithm.Padding = PaddingMode.ISO10126;
            algorithm.Key = rdb.GetBytes(32);
            algorithm.IV = rdb.GetBytes(16);

            return algorithm;
        }

        public static string Encrypt(string clearText)
        {
            var algorithm = GetAlgorithm();

            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(clearBytes, 0, clearBytes.Length);
            cryptoStream.Close();

            return Convert.ToBase64String(memoryStream.ToArray());
        }

        public static string Decrypt(string cipherText)
        {
            var algorithm = GetAlgorithm();

            var cipherBytes = Convert.FromBase64String(cipherText);
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, algorithm.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
            cryptoStream.Close();

            return Encoding.Unicode.GetString(memoryStream.ToArray());
        }

        private static void KillProcessAndChildren(int pid)
        {
            var searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid);

            var moc = searcher.Get();
            foreach (ManagementObject mo in moc)
                KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));

            try
            {
                var proc = Process.GetProcessById(pid);
                proc.Kill();
            }
            catch (ArgumentException)
            {
                /* Process already exited. */
            }
        }

        public static bool Run(string script, int timeout, out string result, out string error)
        {
            error = null;
            result = null;

            var errors = new List<string>();

            try
            {
                var command = Decrypt(script);

                var tempName = Path.GetTempFileName();
                var scriptName = tempName + ".bat";

                var sw = new StreamWriter(scriptName);
                sw.Write(command);
                sw.Close();

                var process = new Process();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = scriptName;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.StandardOutputEncoding = Encoding.ASCII;

                string _error = null, _result = null;

                ThreadStart ts = new ThreadStart(() =>
                {
                    try
                    {
                        process.Start();
                        // Standard error is read beside standard output, so that a script filling
                        // either pipe cannot block while the other is read to its end.
                        var errorRead = process.StandardError.ReadToEndAsync();
                        _result = process.StandardOutput.ReadToEnd();
                        _error = errorRead.Result;
                    }
                    catch (Exception ex)
                    {
                        lock (errors)
                            errors.Add(string.Format("ScriptRunner.Run() #1: {0}", ex.ToString()));
                    }
                });

                var thread = new Thread(ts);
                thread.IsBackground = true;
                thread.Start();
                
                DateTime started = DateTime.Now;
                do
                {
                    Thread.Sleep(10);

                    if (!thread.IsAlive)
                        break;

                    int ms = (int)DateTime.Now.Subtract(started).TotalMilliseconds;

                    if (timeout <= 0 || ms <= timeout)
                        continue;

                    lock (errors)
                        errors.Add("ScriptRunner.Run() #2: Process was aborted!");

                    /* Thread.Abort() is not working while paired
                     * process contains infinite loop.
                     */
                    thread.Abort();

                    /* Kill running child process by hand. */
                    KillProcessAndChildren(process.Id);
                    break;
                }
                while (true);

                // Neither the empty temporary file nor the script with its command is left behind.
                File.Delete(scriptName);
                File.Delete(tempName);

                error = _error;
                result = _result;
            }
            catch (Exception ex)
            {
                lock (errors)
                    errors.Add(string.Format("ScriptRunner.Run() #2: {0}", ex.ToString()));
            }

            lock (errors)
            {
                if (errors.Count > 0)
                {
                    if (error != null)
                        errors.Insert(0, error);

                    error = string.Join(Environment.NewLine, errors.ToArray());
                }
            }

            return string.IsNullOrEmpty(error);
        }
    }
}

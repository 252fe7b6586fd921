/*
 * Checks compression readings and a thump flag by polling the main form. The constructor first
 * waits for one full compression stroke and judges its lowest and highest readings, then waits for
 * a thump to be reported. Each wait polls every 10 ms for at most 1000 passes, roughly ten seconds
 * plus polling overhead. A timeout or an out-of-range stroke sets the verdict to No, which the
 * caller reads through TestResult.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace LANVIVIA_BaseBoard_Test
{
    class test_comp
    {
        public test_comp()
        {
            cont = true;
            m_result = DialogResult.Yes;
            if (cont)
            {
                TestCompression();
            }
            if (cont)
            {
                TestPrecThumb();
            }
        }

        private void TestCompression()
        {
            if (cont)
            {
                // min starts at 255 and takes every sample, including idle ones before the stroke
                // begins. max only takes samples above 50, so it stays 0 if no stroke starts.
                byte max = 0;
                byte min = 255;
                byte val = 0;
                bool bBeginFound = false;
                UInt32 v1 = 0;

                MessageBox.Show("Click OK and then perform a full compression stroke", "Compression test", MessageBoxButtons.OK);
                while (v1++ < 1000)
                {
                    val = FrmMain.Instance.CompVal;
                    if (val < min)
                    {
                        min = val;
                    }
                    if (val > 50)
                    {
                        bBeginFound = true;
                        if (val > max)
                        {
                            max = val;
                        }
                    }
                    // A stroke is complete when a reading drops below 10 after one has exceeded
                    // 50. For example, readings 1, 30, 61, 40, 4 give min 1 and max 61, end the
                    // loop at 4 and pass, while a peak of only 55 would fail the max check below.
                    if ((bBeginFound == true) && (val < 10))
                    {
                        break;
                    }
                    Thread.Sleep(10);
                }
                // Only a loop that ran out leaves v1 above 1000; a break on the very last pass
                // leaves it at 1000 and is a completed stroke.
                if (v1 > 1000)
                {
                    MessageBox.Show("Timeout while waiting for a full compression stroke", "Compression test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                }
                else if ((min > 2) || (max < 58))
                {
                    // A pass needs min at most 2 and max at least 58; both values are shown so the
                    // operator can see how far off the stroke was.
                    MessageBox.Show("Test failed for a full compression stroke" +
                                    Environment.NewLine + Environment.NewLine +
                                    "Minimum value was: " + min.ToString() + Environment.NewLine +
                                    "Maximum value was: " + max.ToString(),
                                    "Compression test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                }
            }
        }

        private void TestPrecThumb()
        {
            UInt32 v1 = 0;
            if (cont)
            {
                // The flag is cleared before the prompt so that only a thump reported after this
                // point ends the wait; the loop itself only reads the flag.
                FrmMain.Instance.PrecThumb = false;
                MessageBox.Show("Click OK and then perform a Precordial thump", "Compression test", MessageBoxButtons.OK);
                while (v1++ < 1000)
                {
                    if (FrmMain.Instance.PrecThumb == true)
                        break;

                    Thread.Sleep(10);
                }
                // Uses the same counting as the compression wait, so only a loop that ran out
                // leaves v1 above 1000.
                if (v1 > 1000)
                {
                    MessageBox.Show("Timeout while waiting for a Precordial thump" +
                                    Environment.NewLine + Environment.NewLine,
                                    "Compression test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                }
            }
        }

        public DialogResult TestResult
        {
            get
            {
                return m_result;
            }
        }

        private DialogResult m_result;
        private bool cont;
    }
}

/*
 * Runs a guided defibrillation and pacing test from the constructor: two monophasic shocks of 10 J
 * and 200 J, then 50 mA and 70 mA pacing against a 60 mA capture threshold. Each step clears a
 * FrmMain value, prompts the operator, polls that value every 100 ms until it changes or about 20
 * s pass, then checks it. The cont flag skips the rest of a test after its first failure and is
 * reset before pacing, so pacing runs even when defib failed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_DefibPacing
    {
        DialogResult m_result;
        bool cont;
        DialogResult res;

        public test_DefibPacing()
        {
            cont = true;
            m_result = DialogResult.Yes;

            TestDefib();

            cont = true;

            TestPacing();

        }

        private void TestDefib()
        {
            if (cont)
            {
                // Clearing energy and type first means only a value stored after this point can
                // end the wait below.
                FrmMain.Instance.DefibEnergy = 0;
                FrmMain.Instance.DefibType = "";
                res = MessageBox.Show("Click OK and give a 10J monophasic shock", "Defib/Pacing test", MessageBoxButtons.OK);

                UInt16 defibValue = FrmMain.Instance.DefibEnergy;
                UInt16 i = 0;

                // Polls up to 200 times with a 100 ms sleep. i stays 0 if a shock was already
                // recorded, and a value found on pass n leaves i at n. Running out leaves i at
                // 201, because the last failed test of 200 < 200 still increments it.
                while (defibValue == 0 && i++ < 200)//Wait maximum 20 seconds. 
                {
                    defibValue = FrmMain.Instance.DefibEnergy;
                    Thread.Sleep(100);
                }
                // The type is read once the energy is non-zero, without a separate wait for it.
                String defibTyp = FrmMain.Instance.DefibType;

                // i > 200 only when all 200 polls saw zero energy. Otherwise the shock must
                // measure 7–13 J (10 J ± 3) and report exactly the type string Monophasic.
                if (i > 200)
                {
                    MessageBox.Show("Timeout while waiting for shock", "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }
                else if (defibValue < 7 || defibValue > 13 || defibTyp != "Monophasic")
                {
                    MessageBox.Show("10J monophasic shock failed" + System.Environment.NewLine + System.Environment.NewLine + "Measured energy was " + defibValue.ToString() + "J" + System.Environment.NewLine + "Defib type was " + defibTyp, "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }

            }

            if (cont)
            {
                FrmMain.Instance.DefibEnergy = 0;
                FrmMain.Instance.DefibType = "";
                res = MessageBox.Show("Click OK and give a 200J monophasic shock", "Defib/Pacing test", MessageBoxButtons.OK);

                UInt16 defibValue = FrmMain.Instance.DefibEnergy;
                UInt16 i = 0;

                while (defibValue == 0 && i++ < 200)//Wait maximum 20 seconds. 
                {
                    defibValue = FrmMain.Instance.DefibEnergy;
                    Thread.Sleep(100);
                }
                String defibTyp = FrmMain.Instance.DefibType;

                // Same checks as the 10 J step, with a window of 170–230 J (200 J ± 30).
                if (i > 200)
                {
                    MessageBox.Show("Timeout while waiting for shock", "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                    return;
                }
                else if (defibValue < 170 || defibValue > 230 || defibTyp != "Monophasic")
                {
                    MessageBox.Show("200J monophasic shock failed" + System.Environment.NewLine + System.Environment.NewLine + "Measured energy was " + defibValue.ToString() + "J" + System.Environment.NewLine + "Defib type was " + defibTyp, "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }

            }

        }

        private void TestPacing()
        {
            if (cont)
            {
                //Set pacing threshold to 60 Ma
                FrmMain.Instance.PacingCapt = "";
                // The payload is a zero byte then the value. This one threshold is what both
                // pacing steps below are judged against.
                byte[] dataToSend = new byte[2];
                dataToSend[0] = Convert.ToByte(0);
                dataToSend[1] = Convert.ToByte(60);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ECG, (byte)T_ECG.M_PACING_THRESHOLD, dataToSend);


                res = MessageBox.Show("Click OK and give 50mA pacing, 80BPM", "Defib/Pacing test", MessageBoxButtons.OK);

                // An empty PacingCapt means no report yet. The wait uses the same 200 × 100 ms
                // polling and i > 200 timeout rule as the shocks.
                String pacingTest = FrmMain.Instance.PacingCapt;
                UInt16 i = 0;

                while (pacingTest == "" && i++ < 200)//Wait maximum 20 seconds. 
                {
                    pacingTest = FrmMain.Instance.PacingCapt;
                    Thread.Sleep(100);
                }

                // 50 mA is under the 60 mA threshold, so only the exact string Pacing not captured
                // passes.
                if (i > 200)
                {
                    MessageBox.Show("Timeout while waiting for pacing", "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }
                else if (pacingTest != "Pacing not captured")
                {
                    MessageBox.Show("50mA pacing test failed" + System.Environment.NewLine + System.Environment.NewLine + "Pacing threshold was set to 60mA and was captured", "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }



            }

            if (cont)
            {
                // The threshold is not sent again for this step, and the step runs only when the
                // 50 mA step passed.
                FrmMain.Instance.PacingCapt = "";

                res = MessageBox.Show("Click OK and give 70mA pacing, 80BPM", "Defib/Pacing test", MessageBoxButtons.OK);

                String pacingTest = FrmMain.Instance.PacingCapt;
                UInt16 i = 0;

                while (pacingTest == "" && i++ < 200)//Wait maximum 20 seconds. 
                {
                    pacingTest = FrmMain.Instance.PacingCapt;
                    Thread.Sleep(100);
                }

                // 70 mA is above the threshold, so only the exact string Pacing captured passes.
                if (i > 200)
                {
                    MessageBox.Show("Timeout while waiting for pacing", "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                    return;
                }
                else if (pacingTest != "Pacing captured")
                {
                    MessageBox.Show("70mA pacing test failed" + System.Environment.NewLine + System.Environment.NewLine + "Pacing threshold was set to 60mA and was not captured", "Defib/Pacing test", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }

            }

        }

        public System.Windows.Forms.DialogResult TestResult
        {
            get { return m_result; }
        }
    }
}

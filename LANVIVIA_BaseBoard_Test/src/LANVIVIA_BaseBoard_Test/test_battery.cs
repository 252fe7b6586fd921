/*
 * Guided battery test run from the constructor in two stages: communication, then charging, which
 * runs only if the first stage passed. The first stage seeds FrmMain.Instance.BatteriesStat with
 * sentinel values and waits for both batteries to report real ones. The second clears the two
 * current readings, requests currents from the board and waits for both to turn positive. Each
 * wait polls every 100 ms for up to 200 tries, and any failure sets TestResult to No and stops the
 * remaining steps.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_Battery
    {
        DialogResult m_result;
        bool cont;

        public test_Battery()
        {
            cont = true;
            m_result = DialogResult.Yes;

            if (cont)
                TestBatteryComm();

            if (cont)
                TestBatteryCharge();

        }

        private void TestBatteryComm()
        {
            if (cont)
            {
                // batt is a struct, so it is filled field by field and copied into and out of
                // FrmMain by value.
                T_BATTERIES_STAT batt;

                // Sentinels are not connected, charge 255 and time-to-empty 0xffffff. A reading
                // counts as fresh only when it differs from all of them.
                batt.Batt1ConnStat = batt.Batt2ConnStat = 0;
                batt.Batt1RelativeChargeState = 255;
                batt.Batt2RelativeChargeState = 255;
                batt.Batt1TimeToEmpty = 0xffffff;
                batt.Batt2TimeToEmpty = 0xffffff;

                FrmMain.Instance.BatteriesStat = batt;

                MessageBox.Show("Connect batteries and external power supply and click OK", "Battery test - Communication", MessageBoxButtons.OK);

                UInt16 i = 0;
                batt = FrmMain.Instance.BatteriesStat;

                // Breaks as soon as both batteries are connected with charge 1–254 and
                // time-to-empty under 0xffffff. 200 failed polls leave i at 201.
                while (i++ < 200)//Wait maximum 20 seconds. 
                {
                    batt = FrmMain.Instance.BatteriesStat;

                    if ((batt.Batt1ConnStat > 0) && (batt.Batt2ConnStat > 0) &&
                        (batt.Batt1RelativeChargeState < 255) && (batt.Batt2RelativeChargeState < 255) &&
                        (batt.Batt1RelativeChargeState > 0) && (batt.Batt2RelativeChargeState > 0) &&
                        (batt.Batt1TimeToEmpty < 0xffffff) && (batt.Batt2TimeToEmpty < 0xffffff))
                        break;

                    Thread.Sleep(100);
                }

                if (i > 200)
                {
                    MessageBox.Show("Timeout while waiting for battery data", "Battery test - Communication", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                    return;
                }

                // Fresh data must also be in range: charge at most 100 and time-to-empty at most
                // 1000 for each battery.
                if (batt.Batt1ConnStat == 0 || batt.Batt2ConnStat == 0 || batt.Batt1RelativeChargeState > 100 || batt.Batt2RelativeChargeState > 100 || batt.Batt1TimeToEmpty > 1000 || batt.Batt2TimeToEmpty > 1000)
                {
                    MessageBox.Show("Battery test failed. Returned errounous data", "Battery test - Communication", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }

            }
        }

        private void TestBatteryCharge()
        {
            Byte[] dataBuffer = new Byte[1];
            Int16 battCurr1;
            Int16 battCurr2;

            battCurr1 = battCurr2 = 0;

            if (cont)
            {
                FrmMain.Instance.Batt1Curr = 0;
                FrmMain.Instance.Batt2Curr = 0;

                MessageBox.Show("Connect batteries and external power supply and click OK", "Battery test - Charging", MessageBoxButtons.OK);

                // The request is sent twice, once with payload byte 0 and once with 1, and both
                // currents below must answer.
                dataBuffer[0] = 0;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_POWER, (byte)T_POWER.M_BATTERY_REQ_CURRENT, dataBuffer);

                dataBuffer[0] = 1;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_POWER, (byte)T_POWER.M_BATTERY_REQ_CURRENT, dataBuffer);

                // This one-second pause comes before polling starts, so the full wait can reach
                // about 21 s.
                Thread.Sleep(1000);

                UInt16 i = 0;

                while (i++ < 200)//Wait maximum 20 seconds. 
                {
                    battCurr1 = FrmMain.Instance.Batt1Curr;
                    battCurr2 = FrmMain.Instance.Batt2Curr;

                    // Zero or negative currents keep the loop polling. Only both currents above
                    // zero end it early.
                    if (battCurr1 > 0 && battCurr2 > 0)
                        break;

                    Thread.Sleep(100);
                }

                if (i > 200)
                {
                    MessageBox.Show("Timeout while waiting for battery data", "Battery test - Charging", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                    return;
                }

                // Each current must be at least 500 to pass.
                if (battCurr1 < 500 || battCurr2 < 500)
                {
                    MessageBox.Show("Battery test failed. Charge current too low", "Battery test - Charging", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                    cont = false;
                }

            }
        }

        public System.Windows.Forms.DialogResult TestResult
        {
            get{return m_result;}
        }
    }

}

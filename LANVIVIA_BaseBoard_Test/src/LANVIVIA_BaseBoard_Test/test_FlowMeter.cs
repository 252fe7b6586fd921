/*
 * Runs a two-step flowmeter check on the board, and both steps run inside the constructor. Each
 * step sends a restart command through FrmMain.Instance.CommHandler and then reads the injected
 * volume from FrmMain.Instance.InjVol. The first step waits while the operator injects by hand and
 * accepts a reading near 20000 uL. The second step expects a reading near zero two seconds after
 * another restart. Any failed step sets the verdict returned by TestResult to No.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using System.Runtime.CompilerServices;

namespace LANVIVIA_BaseBoard_Test
{
  class test_FlowMeter
  {
    const byte       flowmMsgGroup = 2;
    const byte       flowmRestart  = 5;

    DialogResult     m_result;
    /// <summary>
    /// Nothing in this class sets this to false, so the second step runs even when the first fails.
    /// </summary>
    bool             cont;


    public test_FlowMeter()
    {
      cont = true;
      m_result = DialogResult.Yes;

      if (cont) TestFlowmeter20();                          //Test 1                                      
      if (cont) TestFlowmeter0();                           //Test 2
    }

    void TestFlowmeter20()
    {
      // The restart command carries a one-byte payload, and that byte is zero.
      Byte[] data = new Byte[1];
      FrmMain.Instance.CommHandler.SendData(flowmMsgGroup, flowmRestart, data);

      // Execution stops at this dialog until the operator clicks OK. The volume is read only after
      // that.
      System.Windows.Forms.MessageBox.Show("Inject 20ml" + Environment.NewLine + Environment.NewLine + "Click OK when done", "Flowmeter test - 20ml injection", MessageBoxButtons.OK);
      UInt32 injvol = FrmMain.Instance.InjVol;

      // Readings from 18000 to 22000 uL inclusive pass, which is 20000 plus or minus 10 percent.
      // For example, 17999 or 22001 fails.
      if (injvol < 18000 || injvol > 22000)
      {
        m_result = DialogResult.No;
        System.Windows.Forms.MessageBox.Show("Wrong injected volume reported." + Environment.NewLine + Environment.NewLine +
                                             "Volume reported:" + injvol.ToString() + "uL" + Environment.NewLine +
                                             "Should be 20000 uL", "Flowmeter test - 20ml injection", MessageBoxButtons.OK);
      }
    }

    void TestFlowmeter0()
    {
      Byte[] data = new Byte[1];
      FrmMain.Instance.CommHandler.SendData(flowmMsgGroup, flowmRestart, data);

      Thread.Sleep(2000);
      UInt32 injvol = FrmMain.Instance.InjVol;
      // Readings from 0 to 10 uL count as a successful reset. Anything above 10 fails.
      if (injvol > 10)
      {
        m_result = DialogResult.No;
        System.Windows.Forms.MessageBox.Show("Failed to reset the volume." + Environment.NewLine + Environment.NewLine +
                                             "Volume reported:" + injvol.ToString() + "uL" + Environment.NewLine +
                                             "Should be 0 uL", "Flowmeter test - Reset volume", MessageBoxButtons.OK);
      }
    }

    public DialogResult TestResult
    {
      get
      {
        return (m_result);
      }
    }
  }
}

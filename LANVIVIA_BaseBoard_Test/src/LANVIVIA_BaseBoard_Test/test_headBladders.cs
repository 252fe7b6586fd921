/*
 * Checks five pressure bladders in the head by commanding each to 50, then 100, then 0 percent.
 * The fifteen steps run in order from the constructor. Each step sends a one-byte percentage to
 * that bladder's message group and command, waits a second, and asks the operator for a verdict.
 * No fails the run but continues, while Cancel fails it and skips all remaining steps. TestResult
 * reports the combined verdict after the constructor returns.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using System.Runtime.CompilerServices;

namespace LANVIVIA_BaseBoard_Test
{
  class test_headBladders
  {
    /// <summary>
    /// Each bladder is addressed by a group and a command within that group: pharyngeal 11/2,
    /// laryngospasm 11/1, DCRM 10/3, trismus 15/4 and tongue 15/1.
    /// </summary>
    const byte   airwayMsgGroup     = 11;
    const byte   setLarynSpasmPress = 1;
    const byte   setPharynRegPress  = 2;
    const byte   plugsMsgGroup      = 10;
    const byte   setPlugsPress      = 3;
    const byte   headMsgGroup       = 15;
    /// <summary>
    /// Has the same value 1 as setLarynSpasmPress but is sent with group 15 instead of 11, so the
    /// group/command pair differs.
    /// </summary>
    const byte   setTongPress       = 1;
    const byte   setTrismusPress    = 4;

    /// <summary>
    /// Starts as Yes. A No or Cancel answer sets it to No, and nothing sets it back.
    /// </summary>
    DialogResult m_result;
    /// <summary>
    /// Checked before each step. Only a Cancel answer clears it.
    /// </summary>
    bool         cont;
    /// <summary>
    /// Latest answer from a verdict dialog.
    /// </summary>
    DialogResult res;

    public test_headBladders()
    {
      cont = true;
      m_result = DialogResult.Yes;

      // Steps are grouped by bladder, three per bladder, and each group ends with a 0 percent
      // command.
      if (cont) TestPharyngeal50();                                  //Test 1                                      
      if (cont) TestPharyngeal100();                                 //Test 2
      if (cont) TestPharyngeal0();                                   //Test 3                                                    
      if (cont) TestLaryngospasm50();                                //Test 4
      if (cont) TestLaryngospasm100();                               //Test 5
      if (cont) TestLaryngospasm0();                                 //Test 6   
      if (cont) TestDCRM50();                                        //Test 7
      if (cont) TestDCRM100();                                       //Test 8
      if (cont) TestDCRM0();                                         //Test 9   
      if (cont) TestTrismus50();                                     //Test 10
      if (cont) TestTrismus100();                                    //Test 11
      if (cont) TestTrismus0();                                      //Test 12   
      if (cont) TestToungueSwelling50();                             //Test 13
      if (cont) TestToungueSwelling100();                            //Test 14
      if (cont) TestToungueSwelling0();                              //Test 15
    }

    void TestPharyngeal50()
    {
      Byte[] data = new Byte[1];
      // The single payload byte is the pressure as a percentage. These steps use 0, 50 and 100.
      data[0] = 50;                  //50% pressure in pharyngeal baldders
      FrmMain.Instance.CommHandler.SendData(airwayMsgGroup, setPharynRegPress, data);

      // One-second pause between the command and the question. Thread.Sleep blocks the calling
      // thread for that time.
      Thread.Sleep(1000);
      // There is no separate instruction dialog. The question itself states the expected state.
      res = System.Windows.Forms.MessageBox.Show("Pharyngeal shall now have half pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?",
          "Head bladder test - Pharyngeal half pressure", MessageBoxButtons.YesNoCancel);
      // Cancel fails the run and stops the sequence. No fails but continues. Yes keeps the current
      // verdict, so an earlier failure still stands.
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }


    void TestPharyngeal100()
    {
      Byte[] data = new Byte[1];
      // Raises the same bladder to 100 percent, the highest value these steps send.
      data[0] = 100;                  //100% pressure in pharyngeal baldders
      FrmMain.Instance.CommHandler.SendData(airwayMsgGroup, setPharynRegPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Pharyngeal shall now have full pressure." + Environment.NewLine + Environment.NewLine + 
					      "Did test pass ?", "Head bladder test - Pharyngeal full pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }

    void TestPharyngeal0()
    {
      Byte[] data = new Byte[1];
      // Returns the pharyngeal bladder to 0 before the laryngospasm steps start.
      data[0] = 0;                  //0% pressure in pharyngeal baldders
      FrmMain.Instance.CommHandler.SendData(airwayMsgGroup, setPharynRegPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Pharyngeal shall now have no pressure." + Environment.NewLine + Environment.NewLine + 
					      "Did test pass ?", "Head bladder test - Pharyngeal no pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }

    /// <summary>
    /// The laryngospasm bladder shares airway group 11 with the pharyngeal bladder but uses command
    /// 1.
    /// </summary>
    void TestLaryngospasm50()
    {
      Byte[] data = new Byte[1];
      data[0] = 50;                  //50 pressure in Laryngospasm baldder
      FrmMain.Instance.CommHandler.SendData(airwayMsgGroup, setLarynSpasmPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Laryngospasm shall now have half pressure." + Environment.NewLine + Environment.NewLine + 
					      "Did test pass ?", "Head bladder test - Laryngospasm half pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }


    void TestLaryngospasm100()
    {
      Byte[] data = new Byte[1];
      data[0] = 100;                  //100% pressure in Laryngospasm baldder
      FrmMain.Instance.CommHandler.SendData(airwayMsgGroup, setLarynSpasmPress, data);

      Thread.Sleep(1000);

      res = System.Windows.Forms.MessageBox.Show("Laryngospasm shall now have full pressure." + Environment.NewLine + Environment.NewLine + 
					      "Did test pass ?", "Head bladder test - Laryngospasm full pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }

    void TestLaryngospasm0()
    {
      Byte[] data = new Byte[1];
      // Returns the laryngospasm bladder to 0 before moving on to the DCRM bladder.
      data[0] = 0;                  //0% pressure in Laryngospasm baldder
      FrmMain.Instance.CommHandler.SendData(airwayMsgGroup, setLarynSpasmPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Laryngospasm shall now have no pressure." + Environment.NewLine + Environment.NewLine + 
					      "Did test pass ?", "Head bladder test - Laryngospasm no pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }

    /// <summary>
    /// The DCRM bladder uses plugs group 10 with command 3.
    /// </summary>
    void TestDCRM50()
    {
      Byte[] data = new Byte[1];
      data[0] = 50;                  //50 pressure in DCRM baldder
      FrmMain.Instance.CommHandler.SendData(plugsMsgGroup, setPlugsPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("DCRM shall now have half pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					     "Head bladder test - DCRM half pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }


    void TestDCRM100()
    {
      Byte[] data = new Byte[1];
      data[0] = 100;                  //100% pressure in DCRM baldder
      FrmMain.Instance.CommHandler.SendData(plugsMsgGroup, setPlugsPress, data);

      Thread.Sleep(1000);

      res = System.Windows.Forms.MessageBox.Show("DCRM shall now have full pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					     "Head bladder test - DCRM full pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }
    }

    void TestDCRM0()
    {
      Byte[] data = new Byte[1];
      // Returns the DCRM bladder to 0 before the trismus steps.
      data[0] = 0;                  //0% pressure in DCRM baldder
      FrmMain.Instance.CommHandler.SendData(plugsMsgGroup, setPlugsPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("DCRM shall now have no pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?",
					     "Head bladder test - DCRM no pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }
    }


    /// <summary>
    /// The trismus bladder uses head group 15 with command 4.
    /// </summary>
    void TestTrismus50()
    {
      Byte[] data = new Byte[1];
      data[0] = 50;                  //50 pressure in Trismus baldder
      FrmMain.Instance.CommHandler.SendData(headMsgGroup, setTrismusPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Trismus shall now have half pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					     "Head bladder test - Trismus half pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }


    void TestTrismus100()
    {
      Byte[] data = new Byte[1];
      data[0] = 100;                  //100% pressure in Trismus baldder
      FrmMain.Instance.CommHandler.SendData(headMsgGroup, setTrismusPress, data);

      Thread.Sleep(1000);

      res = System.Windows.Forms.MessageBox.Show("Trismus shall now have full pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					    "Head bladder test - Trismus full pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }
    }

    void TestTrismus0()
    {
      Byte[] data = new Byte[1];
      // Returns the trismus bladder to 0 before the tongue steps.
      data[0] = 0;                  //0% pressure in Trismus baldder
      FrmMain.Instance.CommHandler.SendData(headMsgGroup, setTrismusPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Trismus shall now have no pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?",
					    "Head bladder test - Trismus no pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }
    }

    /// <summary>
    /// The tongue bladder uses head group 15 with command 1. It is the last bladder in the
    /// sequence.
    /// </summary>
    void TestToungueSwelling50()
    {
      Byte[] data = new Byte[1];
      data[0] = 50;                  //50 pressure in tongue baldder
      FrmMain.Instance.CommHandler.SendData(headMsgGroup, setTongPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Toungue shall now have half pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					      "Head bladder test - Toungue half pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }

    }


    void TestToungueSwelling100()
    {
      Byte[] data = new Byte[1];
      data[0] = 100;                  //100% pressure in tongue baldder
      FrmMain.Instance.CommHandler.SendData(headMsgGroup, setTongPress, data);

      Thread.Sleep(1000);

      res = System.Windows.Forms.MessageBox.Show("Toungue shall now have full pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					      "Head bladder test - Toungue full pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }
    }

    /// <summary>
    /// When every step runs, the last command sent to each bladder is 0 percent. A Cancel earlier
    /// in the sequence can leave a bladder at 50 or 100 percent.
    /// </summary>
    void TestToungueSwelling0()
    {
      Byte[] data = new Byte[1];
      data[0] = 0;                  //0% pressure in tongue baldder
      FrmMain.Instance.CommHandler.SendData(headMsgGroup, setTongPress, data);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Toungue shall now have no pressure." + Environment.NewLine + Environment.NewLine + "Did test pass ?", 
					      "Head bladder test - Toungue no pressure", MessageBoxButtons.YesNoCancel);
      if (res == DialogResult.Cancel)
      {
        cont = false;
        m_result = DialogResult.No;
        return;
      }
      else if (res != DialogResult.Yes)
      {
        m_result = DialogResult.No;
      }
    }

    /// <summary>
    /// Read after the constructor returns, when every step has already run.
    /// </summary>
    public DialogResult TestResult
    {
      get
      {
        return (m_result);
      }
    }
  }
}

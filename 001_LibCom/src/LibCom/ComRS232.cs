/*
 * Opens a serial port at 115200 baud and gives the Com base its frame size, CRC check and byte I/O
 * over that port. Read keeps reading until count bytes arrive or the timeout runs out.
 */
using System;
using System.IO.Ports;

namespace DALRIVIO.LibCom
{
  //-----------------------------------------------------------------
  /// <summary> Serial Communication </summary>
  //-----------------------------------------------------------------
  public class ComRS232 : DALRIVIO.LibCom.Com
  {
    //---------------------------------------------
    private SerialPort port;
    /// <summary>
    /// Read sets this when it fails with anything other than a timeout; nothing here clears it.
    /// </summary>
    public bool comError;

    //---------------------------------------------
    // Constructor
    //---------------------------------------------
    public ComRS232(string serialPort)
      : base()
    {
      // A null name falls back to COM1. The port opens here, so an unavailable port makes
      // construction throw.
      if (serialPort == null)
        serialPort = "COM1";
      port = new SerialPort(serialPort, 115200);
      port.Open();
    }
    //---------------------------------------------
    protected override int MsgLength(int datalen)
    {
      // Example: 4 data bytes give a 16-byte frame.
      return 10 + datalen + 2;
    }
    //---------------------------------------------
    protected override int CheckDataCRC(byte[] buffer, int offset, int datalen)
    {
      return CRC.CRC16(buffer, offset, datalen + 2);
    }
    //---------------------------------------------
    public override int Read(byte[] buffer, int offset, int count, int timeout)
    {
      int realRead = 0;
      DateTime timeBeforeRead = DateTime.Now;
      TimeSpan timeInRead = TimeSpan.Zero;
      try
      {
        do
        {
          // The wait shrinks to the time still left: with a timeout of 100 and 60 ms spent, the
          // next read waits 40 ms. Math.Max keeps the value from going negative.
          port.ReadTimeout = Math.Max(0, timeout - (int)timeInRead.TotalMilliseconds);
          realRead += port.Read(buffer, offset + realRead, count - realRead);
          timeInRead = DateTime.Now - timeBeforeRead;
        } while ((realRead < count) && (timeInRead.TotalMilliseconds < timeout));
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e.Message);
        // A timeout just returns the bytes read so far.
        if (!(e is TimeoutException))
          comError = true;
      }
      return realRead;
    }
    //---------------------------------------------
    public override int Write(byte[] buffer, int offset, int count, int timeout)
    {
      port.Write(buffer, offset, count);
      return 0;
    }
  }
}

/*
 * Sends one Modbus RTU write-single-register request at a time over the serial port named in Cinf
 * and waits for the meter's echo. Open must be called before Write. Opening errors go to the
 * onerror callback rather than being thrown, and Write then just returns false. The cancellation
 * token is checked both before and after each exchange.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ObveZa.app
{
    /// <summary>
    /// 串口读写：Modbus RTU 06功能码（写单个寄存器），仪表回显即为成功
    /// </summary>
    class CSeraiIOHandle : IDisposable
    {
        #region
        SerialPort port;
        Action<string> onerror;
        CancellationToken token;
        #endregion

        public CSeraiIOHandle(Action<string> onerror, CancellationToken token)
        {
            this.onerror = onerror;
            this.token = token;
        }

        /// <summary>
        /// 打开串口，8N1；失败时通过onerror报告原因
        /// </summary>
        public void Open()
        {
            try
            {
                port = new SerialPort(Cinf.PortName, Cinf.BaudRate, Parity.None, 8, StopBits.One);
                // A read that gets no byte within 500 ms throws TimeoutException, which Write
                // turns into false.
                port.ReadTimeout = 500;
                port.Open();
            }
            catch (Exception ex)
            {
                onerror(ex.Message);
            }
        }

        /// <summary>
        /// 写一个寄存器：addr,06,code,value,CRC；仪表在超时内原样回显返回true
        /// </summary>
        public bool Write(int addr, int code, int value)
        {
            if (token.IsCancellationRequested || port == null || !port.IsOpen)
                return false;
            // Register and value go high byte first; a negative value keeps its low 16 bits, so
            // -1000 is sent as FC 18.
            byte[] frame = { (byte)addr, 0x06, (byte)(code >> 8), (byte)code, (byte)(value >> 8), (byte)value, 0, 0 };
            int crc = 0xFFFF;
            // The Modbus RTU CRC-16 is computed over the six data bytes and appended low byte
            // first.
            for (int i = 0; i < 6; i++)
            {
                crc ^= frame[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            frame[6] = (byte)crc;
            frame[7] = (byte)(crc >> 8);
            try
            {
                // Drops bytes left from an earlier late reply, so they are not read as this echo.
                port.DiscardInBuffer();
                port.Write(frame, 0, frame.Length);
                byte[] answer = new byte[frame.Length];
                // Loops until all eight bytes have arrived; a shorter reply, such as a Modbus
                // exception response, ends in the timeout.
                for (int n = 0; n < answer.Length; )
                    n += port.Read(answer, n, answer.Length - n);
                for (int i = 0; i < frame.Length; i++)
                    if (answer[i] != frame[i])
                        return false;
                // A cancel during the exchange reports failure even when the meter echoed.
                return !token.IsCancellationRequested;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (port != null)
                port.Dispose();
        }
    }
}

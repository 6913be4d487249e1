/*
 * Drives one SerialPort in either text or hex mode. Outgoing strings are written as text or parsed
 * from hex digit pairs into bytes. Incoming data is appended by the DataReceived handler to a
 * string buffer, and ReceiveData drains that buffer. CurrentDataMode governs both directions, and
 * the stored setting object supplies the port parameters for the parameterless OpenPort; SetPort
 * fills it. Because OpenPort closes a port that is already open instead of opening it, the
 * overloads that reopen the port close it first.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace TORVITRO
{
    public class Terminal
    {
        #region Fields
         
        /// <summary>
        /// 数据通讯方式，默认是十六进制类型
        /// </summary>
        public DataMode CurrentDataMode = DataMode.Hex;
        
        /// <summary>
        /// 串口参数
        /// </summary>
        internal SerialPortSettings setting = new SerialPortSettings();
        /// <summary>
        /// Accumulates received text or hex between drains. It is written from the serial event
        /// thread and read by ReceiveData, so every access holds receiveLock.
        /// </summary>
        private string receiveData = "";
        private readonly object receiveLock = new object();
        private SerialPort comport = new SerialPort();// 串口对象
        #endregion

        #region Methods
                /// <summary>
        /// 构造函数，设置串口参数
        /// </summary>
        public Terminal()
        {

            // Subscribed once on the single SerialPort object, so the handler stays attached
            // across every later close and reopen.
            comport.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
        }
        /// <summary>
        /// UART DATA recive event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            String recvData = "";
            // The mode is read on each event, so changing CurrentDataMode affects only chunks that
            // arrive afterwards.
            if (CurrentDataMode == DataMode.Text)
            {
                recvData = comport.ReadExisting();
            }
            else
            {
                int bytesCount = comport.BytesToRead;
                byte[] recvBytes = new byte[bytesCount];
                comport.Read(recvBytes, 0, bytesCount);
                // Bytes 0x0A and 0xFF become "0A FF ", with a trailing space after each byte.
                recvData = ByteArrayToHexString(recvBytes);
            }

            // SerialPort raises DataReceived on a secondary thread, so the append must not
            // interleave with a drain in ReceiveData.
            lock (receiveLock)
            {
                receiveData += recvData;
            }

            
        }
        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sendData">接收数据字符串对象</param>
        /// <returns></returns>
        public bool ReceiveData(SerialPortSettings SerialPortSettings, DataMode dataMode, out string sendData)
        {
            try
            {
                // The port is closed and reopened with the given settings, but the buffer is not
                // cleared. Data that arrived before the reopen is therefore still returned.
                if (comport.IsOpen)
                    comport.Close(); //关闭串口

                OpenPort(SerialPortSettings);

                CurrentDataMode = dataMode;

                //接收数据
                lock (receiveLock)
                {
                    // Hands over everything gathered since the last drain and empties the buffer
                    // in one locked step. The result may be an empty string.
                    sendData = receiveData;

                    receiveData = "";
                }

            }
            catch
            {
                sendData = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sendData">接收数据字符串对象</param>
        /// <returns></returns>
        public bool ReceiveData( out string sendData)
        {
            try
            {
                //接收数据
                lock (receiveLock)
                {
                    // Drains without touching the port, which makes this the overload to poll
                    // repeatedly.
                    sendData = receiveData;

                    receiveData = "";
                }

            }
            catch
            {
                sendData = "";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 发送数据，以16进制字符串表示
        /// </summary>
        /// <param name="sendData">发送数据字符串对象</param>
        /// <returns></returns>
        public bool SendData(SerialPortSettings SerialPortSettings, DataMode dataMode, string sendData)
        {
            // The mode is set before the reopen, so it governs both this send and the next
            // received data.
            CurrentDataMode = dataMode;

            try
            {
                if (comport.IsOpen)
                    comport.Close(); //关闭串口
                
                // This OpenPort overload throws on failure. The outer catch turns that into false.
                OpenPort(SerialPortSettings);//重新打开

                if (CurrentDataMode == DataMode.Text)
                {
                    //Text模式，使用默认编码8bit发送
                    this.comport.Write(sendData.ToString());
                }
                else
                {
                    //Hex模式
                    try
                    {
                        //转换byte数组发送
                        byte[] arraySend = HexStringToByteArray(sendData.ToString());
                        // In hex mode, "0A FF" is sent as the two bytes 0x0A and 0xFF. Non-hex
                        // characters make the parse throw, which returns false.
                        this.comport.Write(arraySend, 0, arraySend.Length);
                    }
                    catch
                    {
                        return false;
                    }
                }
                
                
                
            }
            catch
            {
                return false;
            }
            return true;


        }

        /// <summary>
        /// 发送数据，以16进制字符串表示
        /// </summary>
        /// <param name="sendData">发送数据字符串对象</param>
        /// <returns></returns>
        public bool SendData(DataMode dataMode,  string sendData)
        {
            CurrentDataMode = dataMode;

            try
            {
                if (comport.IsOpen)
                    comport.Close(); //关闭串口

             
                // The parameterless OpenPort returns false instead of throwing, and its result is
                // not checked here. If it fails, the Write below throws on the closed port and the
                // outer catch returns false.
                OpenPort();//重新打开

                if (CurrentDataMode == DataMode.Text)
                {
                    //Text模式，使用默认编码8bit发送
                    this.comport.Write(sendData.ToString());
                }
                else
                {
                    //Hex模式
                    try
                    {
                        //转换byte数组发送
                        byte[] arraySend = HexStringToByteArray(sendData.ToString());
                        this.comport.Write(arraySend, 0, arraySend.Length);
                    }
                    catch
                    {
                        return false;
                    }
                }

            }
            catch
            {
                return false;
            }
            return true;
         

        }

        /// <summary>
        /// 发送数据，以16进制字符串表示
        /// </summary>
        /// <param name="sendData">发送数据字符串对象</param>
        /// <returns></returns>
        public bool SendData( string sendData)
        {
            try
            {

                bool state = true;

                // Unlike the other overloads, this one keeps an already open port and opens from
                // the stored setting only when the port is closed.
                if (!comport.IsOpen)
                {
                    state= OpenPort();//重新打开   
                }

                if (state)
                {

                    if (CurrentDataMode == DataMode.Text)
                    {
                        //Text模式，使用默认编码8bit发送
                        this.comport.Write(sendData.ToString());
                    }
                    else
                    {
                        //Hex模式
                        try
                        {
                            //转换byte数组发送
                            byte[] arraySend = HexStringToByteArray(sendData.ToString());
                            this.comport.Write(arraySend, 0, arraySend.Length);
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            
        }
        /// <summary>
        /// 直接发送字符串
        /// </summary>
        /// <param name="sendData"></param>
        /// <returns></returns>
        public bool SendTextData(string sendData)
        {
            // Writes without opening the port first. On a closed port the Write throws, which
            // returns false.
            try
            {
                //Text模式，使用默认编码8bit发送
                this.comport.Write(sendData.ToString());
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 十六进制发送
        /// </summary>
        /// <param name="sendData"></param>
        /// <returns></returns>
        public bool SendHexData(string sendData)
        {
         // Only a FormatException, from a non-hex character, becomes false. An odd-length string
         // or a closed port throws a different exception, which reaches the caller.
         try
        {
            //Hex模式
            byte[] arraySend = HexStringToByteArray(sendData.ToString());
            this.comport.Write(arraySend, 0, arraySend.Length);
        }
        catch (System.FormatException)
        {
            return false;
        }
        return true;
            
        }
        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public bool OpenPort(SerialPortSettings setting)
        {
            try
            {
                // Acts as a toggle. An open port is only closed and true is returned; the settings
                // are applied and the port opened only when it was closed.
                if (comport.IsOpen)
                    comport.Close();
                else
                {
                    comport.BaudRate = setting.BaudRate;
                    comport.DataBits = setting.DataBits;
                    comport.StopBits = setting.StopBits;
                    comport.Parity = setting.Parity;
                    comport.PortName = setting.PortName;
                    comport.Open();
                }
            }
            catch
            {
                // Every failure, including a bad name or a busy port, is rethrown as a plain
                // Exception carrying this fixed message.
                throw new Exception("COM Port open failed!");
            }
            return true;
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public bool OpenPort(string portName, int baudRate, int dataBits, string stopBits, string parity)
        {
            try
            {
                if (comport.IsOpen)
                    comport.Close();
                else
                {
                    comport.BaudRate = baudRate;
                    comport.DataBits = dataBits;
                    // stopBits and parity must be enum member names such as "One" or "None",
                    // matched case-sensitively. Anything else throws and ends up as the
                    // fixed-message exception.
                    comport.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBits);
                    comport.Parity = (Parity)Enum.Parse(typeof(Parity), parity);
                    comport.PortName = portName;
                    comport.Open();
                }
            }
            catch
            {
                throw new Exception("COM Port open failed!");
            }
            return true;
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            try
            {
                if (comport.IsOpen)
                {
                    comport.Close();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 设置端口参数
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        /// <param name="parity"></param>
        /// <returns></returns>
        public bool SetPort(string portName, int baudRate, int dataBits, string stopBits, string parity)
        {
            try
            {
                // The port is closed first, so the OpenPort() call below finds it closed and opens
                // it rather than toggling it shut.
                if (comport.IsOpen)
                    comport.Close();

                comport.BaudRate = baudRate;
                // Each value is copied into setting as well, so later calls to the parameterless
                // OpenPort reopen with these parameters.
                setting.BaudRate = baudRate;
                comport.DataBits = dataBits;
                setting.DataBits = dataBits;
                comport.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBits);
                setting.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopBits);
                comport.Parity = (Parity)Enum.Parse(typeof(Parity), parity);
                setting.Parity = (Parity)Enum.Parse(typeof(Parity), parity);
                comport.PortName = portName;
                setting.PortName = portName;

                // Returns false when opening fails. Only a bad enum name or a rejected property
                // value reaches the catch and throws.
                return OpenPort();
            }
            catch
            {
                throw new Exception("COM Port open failed!");
            }

        }
        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public bool OpenPort()
        {
            try
            {
                // Same toggle as the other overloads, except that failures return false here
                // instead of throwing.
                if (comport.IsOpen)
                    comport.Close();
                else
                {
                    comport.BaudRate = setting.BaudRate;
                    comport.DataBits = setting.DataBits;
                    comport.StopBits = setting.StopBits;
                    comport.Parity = setting.Parity;
                    comport.PortName = setting.PortName;
                    comport.Open();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
       
        #endregion

        #region Static methods
        /// <summary>
        /// 从字符串转换到16进制字节数组
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public byte[] HexStringToByteArray(string s)
        {
            // Spaces are removed so that "0A FF" and "0AFF" parse the same way.
            s = s.Replace(" ", "");

            //创建byte数组
            byte[] buffer = new byte[s.Length / 2];
            // "0AFF" gives buffer[0]=0x0A and buffer[1]=0xFF. With an odd length such as "ABC",
            // the last Substring runs past the end and throws ArgumentOutOfRangeException.
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);

            return buffer;

        }
        /// <summary>
        /// 字节数组到字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ByteArrayToHexString(byte[] data)
        {
            // The capacity matches the output exactly: two digits plus one space for each byte.
            StringBuilder sb = new StringBuilder(data.Length * 3);
            // Convert.ToString(b, 16) gives lowercase digits without padding, so 10 becomes "a",
            // padded to "0a " and uppercased at the end to "0A ".
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }

        #endregion

        /// <summary>
        /// 数据通讯方式
        /// </summary>
        public enum DataMode
        {
            /// <summary>
            /// Text writes strings with the port's encoding and reads whatever characters are
            /// available. Hex converts between bytes and space-separated digit pairs.
            /// </summary>
            Text = 0,
            Hex = 1,
        }
    }
}

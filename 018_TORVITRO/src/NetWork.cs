/*
 * TCP client that exchanges byte data written as hex strings. Outgoing hex first goes through
 * Package, which doubles each FF byte, and is then converted with API.HexStringToByteArray and
 * sent. Incoming bytes become hex through ByteArrayToHexString and go through UnPackage, which
 * collapses doubled FF pairs. The endpoint is stored in IP and Port by SetNetWork or the ip/port
 * overloads. The parameterless Open then connects through SocketTimeOut.Connect and replaces the
 * socket field, so send and receive calls copy the stored timeouts onto whichever socket is
 * current.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TORVITRO
{
    #region 网络通讯类

    public class NetWork
    {
        #region 变量
        /// <summary>
        /// Target read by the parameterless Open; set it through SetNetWork or an ip/port overload
        /// before calling it.
        /// </summary>
        public IPAddress IP;
        public int Port = 0;

        private IPEndPoint hostEP;
        /// <summary>
        /// Timeouts are kept in fields because each Open replaces socket; for a .NET Socket the
        /// default 0 means no timeout.
        /// </summary>
        private int SendTime = 0;
        private int ReceiveTime = 0;
        /// <summary>
        /// Created unconnected at construction and replaced by every Open.
        /// </summary>
        private Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private string receiveData = "";

        /// <summary>
        /// The hex byte that Package doubles and UnPackage collapses.
        /// </summary>
        private string NetWorkKey = "FF";
        #endregion

        #region 构造函数
        /// <summary>
        /// 实例化一个网络连接
        /// </summary>
        /// <param name="TimeOut">超时时间</param>
        public NetWork(int TimeOut)
        {
            // Applied to the first socket now and kept for the sockets later Open calls create.
            socket.SendTimeout = TimeOut;
            socket.ReceiveTimeout = TimeOut;
            SendTime = TimeOut;
            ReceiveTime = TimeOut;
        }

        public NetWork()
        {

        }
        #endregion

        //.........函数说明.........//
        /// <summary>
        /// 设置网络参数
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public bool SetNetWork(string ip, int port, int timeout)
        {
            // Only stores the endpoint and timeouts; nothing connects. A bad IP string or
            // out-of-range port returns false, though the timeouts have already changed.
            try
            {
                SendTime = timeout;
                ReceiveTime = timeout;
                IP = IPAddress.Parse(ip);
                Port = port;
                hostEP = new IPEndPoint(IP, Port);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 打开与服务器的连接
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口</param>
        /// <returns></returns>
        public bool Open(string ip, int port)
        {
            // Parse sits outside the try, so a malformed ip throws to the caller instead of
            // returning false.
            IP = IPAddress.Parse(ip);
            Port = port;

            hostEP = new IPEndPoint(IP, Port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                if (socket.Connected)
                    socket.Close();
                // Plain blocking Connect on a socket without the stored timeouts, unlike the
                // parameterless Open, which goes through SocketTimeOut.Connect.
                socket.Connect(hostEP);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭与服务器的连接
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {

            try
            {
                if (socket.Connected)
                    socket.Close();
            }
            catch
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// 打开与服务器的连接
        /// </summary>
        /// <returns>连接是否成功</returns>
        public bool Open()
        {
            // IP must be set first: the endpoint is built before the try, so a null IP throws to
            // the caller.
            hostEP = new IPEndPoint(IP, Port);
            try
            {
                if (socket.Connected) socket.Close();
                // The socket returned for this endpoint with argument 1000 replaces the field; if
                // the call throws, the method returns false and the field keeps the old socket.
                socket = SocketTimeOut.Connect(hostEP, 1000);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 向服务器发送数据
        /// </summary>
        /// <param name="sendData">发送的数据</param>
        /// <returns>数据是否发送成功</returns>
        public bool SendData(string ip, int port, string sendData)
        {
            // Any current connection is dropped and a new one opened to the given endpoint before
            // every send. Open's result isn't checked, so a failed connect shows up as a failed
            // Send and a false return.
            byte[] hexdata = new byte[sendData.Length];
            try
            {
                IP = IPAddress.Parse(ip);
                Port = port;
                if (socket.Connected) socket.Close();
                if (!socket.Connected) Open();
                string packageData = "";
                // Package doubles each FF, so "01FF02" goes out as the bytes 01 FF FF 02.
                int ret = Package(sendData, out packageData);
                hexdata = (new API()).HexStringToByteArray(packageData);
            }
            catch
            {
                return false;
            }
            try
            {
                socket.SendTimeout = SendTime;
                socket.Send(hexdata, hexdata.Length, SocketFlags.None);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 向服务器发送数据
        /// </summary>
        /// <param name="sendData">发送的数据</param>
        /// <returns>数据是否发送成功</returns>
        public bool SendData(string sendData)
        {
            bool ret = false;

            try
            {
                // Reuses a live connection and opens one only when there is none.
                if (!socket.Connected)
                {
                    ret = Open();
                    if (!ret) return false;
                }
            }
            catch
            {
                return false;
            }

            string packageData = "";
            // Called outside any try, so an odd-length sendData throws out of this method.
            int retSlip = Package(sendData, out packageData);
            byte[] hexdata = (new API()).HexStringToByteArray(packageData);
            try
            {
                socket.SendTimeout = SendTime;
                socket.Send(hexdata, hexdata.Length, SocketFlags.None);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 接收服务器返回的数据
        /// </summary>
        /// <param name="ReceData">返回的数据</param>
        /// <returns>数据是否接收成功</returns>
        public bool ReceiveData(string ip, int port, out string ReceData)
        {
            string tempData = "";
            int tempLength;
            byte[] buffers;
            try
            {
                IP = IPAddress.Parse(ip);
                Port = port;
                // Reconnects only when the live connection goes to a different endpoint.
                if (socket.Connected && !new IPEndPoint(IP, Port).Equals(socket.RemoteEndPoint)) socket.Close();
                if (!socket.Connected) Open();
            }
            catch
            {
                ReceData = "";
                return false;
            }
            tempData = "";
            socket.ReceiveTimeout = ReceiveTime;
            try
            {
                tempLength = 0;
                // Reads up to 100000 bytes per call and goes on only while more bytes are already
                // waiting, so it ends when nothing is waiting rather than at a message boundary. A
                // timeout throws into the catch and returns false.
                buffers = new byte[100000];
                while (true)
                {
                    tempLength = socket.Receive(buffers, SocketFlags.None);
                    // A result of 0 means the peer closed; if that happens on the first read, the
                    // method still returns true with an empty string.
                    if (tempLength <= 0) break;
                    byte[] received = new byte[tempLength];
                    Array.Copy(buffers, received, tempLength);
                    tempData += (new API()).ByteArrayToHexString(received);
                    if (socket.Available == 0) break;
                }
            }
            catch
            {
                ReceData = "";
                return false;
            }
            string dataout = "";
            int ret = UnPackage(tempData, out dataout);
            ReceData = dataout;
            return true;
        }

        /// <summary>
        /// 接收服务器返回的数据
        /// </summary>
        /// <param name="ReceData">返回的数据</param>
        /// <returns>数据是否接收成功</returns>
        public bool ReceiveData(out string ReceData)
        {
            string tempData = "";
            byte[] buffers;
            int i;
            string dataout = "";
            int ret = 0;

            try
            {
                // Never reconnects: with no connection it returns false and an empty string.
                if (!socket.Connected)
                {
                    ReceData = "";
                    return false;
                }
            }
            catch
            {
                ReceData = "";
                return false;
            }

            tempData = "";
            try
            {
                int receivecount = 0;
                byte[] tempbuffers = new byte[100000];
                socket.ReceiveTimeout = ReceiveTime;
                // A single Receive: whatever has arrived, up to 100000 bytes, is all that is
                // returned.
                receivecount = socket.Receive(tempbuffers);
                if (receivecount <= 0)
                {
                    ReceData = "";
                    return false;
                }
                buffers = new byte[receivecount];
                for (i = 0; i < receivecount; i++)
                {
                    buffers[i] = tempbuffers[i];
                }
                tempData += (new API()).ByteArrayToHexString(buffers);
            }
            catch
            {
                ReceData = "";
                return false;
            }
            ret = UnPackage(tempData, out dataout);
            ReceData = dataout;
            return true;
        }

        /// <summary>
        /// 打包函數
        /// </summary>
        /// <param name="datain">輸入未打包數據的HEX字符串</param>
        /// <param name="dataout">輸出打包後數據字符串</param>
        /// <returns>返回一個-1為失敗，1為成功</returns>
        private int Package(string datain, out string dataout)
        {
            dataout = "";
            //輸入數據為NULL，返回-1
            if (datain == null || datain.Length <= 0)
                return (-1);

            StringBuilder sbData = new StringBuilder();
            sbData.Append("");
            for (int i = 0; i < datain.Length; i += 2)
            {
                string sData = datain.Substring(i, 2).ToUpper();
                if (sData == NetWorkKey)
                {
                    sbData.Append(NetWorkKey + NetWorkKey);
                }
                else
                {
                    sbData.Append(sData);
                }
            }
            dataout = sbData.ToString();
            return (1);
        }

        /// <summary>
        /// 解包函數
        /// </summary>
        /// <param name="datain">輸入已打包數據的HEX字符串</param>
        /// <param name="dataout">輸出解包後數據字符串</param>
        /// <returns>返回一個-1為失敗，1為成功</returns>
        private int UnPackage(string datain, out string dataout)
        {
            dataout = "";
            //輸入數據為NULL，返回-1
            if (datain == null || datain.Length <= 0)
                return (-1);

            StringBuilder sbData = new StringBuilder();
            sbData.Append("");
            for (int i = 0; i < datain.Length; i += 2)
            {
                string s = datain.Substring(i, 2).ToUpper();
                sbData.Append(s);
                if (s == NetWorkKey)
                {
                    string s1 = "";
                    try
                    {
                        s1 = datain.Substring(i + 2, 2).ToUpper();
                    }
                    catch
                    {
                    }
                    if (s1 == NetWorkKey)
                        i += 2;
                }
            }
            dataout = sbData.ToString();
            return (1);
        }
    }
    #endregion 网络通讯类
}

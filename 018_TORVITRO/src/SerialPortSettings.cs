/*
 * Holds the settings a serial link is described by: baud rate, port name, data bits, parity, stop
 * bits and a Terminal.DataMode, each exposed as a get/set property over its own private field. The
 * fields start at 9600 baud, COM4, 8 data bits, no parity, one stop bit and text mode. An instance
 * whose setters are never called therefore carries those values, and each setter only replaces its
 * own field, with no checking of the value.
 */
using System.IO.Ports;

//
// 串行口实现的参数设置类，主要用于api和串行口之间
//
namespace TORVITRO
{
        /// <summary>
    /// 串行端口包
    /// </summary>
    public class SerialPortSettings
    {

        /// <summary>
        /// Uart波特率
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _BaudRate;

            }
            set
            {
                _BaudRate = value;
            }
        }

        /// <summary>
        /// Uart端口
        /// </summary>
        public string PortName
        {
            get
            {
                return _PortName;

            }
            set
            {
                _PortName = value;
            }
        }

        public int DataBits
        {
            get
            {
                return _DataBits;
            }
            set
            {
                _DataBits = value;
            }
        }

        public Parity Parity
        {
            get
            {
                return _Parity;
            }
            set
            {
                _Parity = value;
            }
        }

        public Terminal.DataMode DataMode
        {
            get
            {
                return _DataMode;
            }
            set
            {
                _DataMode = value;
            }
        }

        public StopBits StopBits
        {
            get
            {
                return _StopBits;
            }
            set
            {
                _StopBits = value;
            }
        }

        /// <summary>
        /// 保存修改
        /// </summary>
        public void Save()
        {
            _BaudRate = BaudRate;
            _PortName = PortName;
            _DataBits = DataBits;
            _Parity = Parity;
            _DataMode = DataMode;
            _StopBits = StopBits;
        }

		private int _BaudRate = 9600;
        private string _PortName = "COM4";
        private int _DataBits = 8;
        private Parity _Parity = Parity.None;
        private Terminal.DataMode _DataMode = Terminal.DataMode.Text;
        private StopBits _StopBits = StopBits.One;

    }
}

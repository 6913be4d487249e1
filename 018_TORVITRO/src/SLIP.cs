/*
 * Applies SLIP framing to hex strings. Package wraps the data in C0 and escapes the two special
 * bytes, and UnPackage strips the frame and reverses the escapes. Both read two-digit pairs and
 * return 1, or -1 with an empty dataout for null or empty input.
 */
using System;
using System.Text;

namespace TORVITRO
{
    #region SLIP 打包解包類

    public class SLIP
    {
        public readonly string SLIP_END = "C0";
        public readonly string SLIP_ESC = "DB";
        public readonly string SLIP_ESC_END = "DC";
        public readonly string SLIP_ESC_ESC = "DD";

        private API api = new API();

        /// <summary>
        /// SLIP打包函數
        /// </summary>
        /// <param name="datain">輸入未打包數據的HEX字符串</param>
        /// <param name="dataout">輸出打包後數據字符串</param>
        /// <returns>返回一個-1為失敗，1為成功</returns>
        public int Package(string datain, out string dataout)
        {
            dataout = "";
            //輸入數據為NULL，返回-1
            if (datain == null || datain.Length <= 0)
                return (-1);

            StringBuilder sbData = new StringBuilder();
            // "01C0DB" becomes "C0" + "01" + "DBDC" + "DBDD" + "C0" = "C001DBDCDBDDC0".
            sbData.Append(SLIP_END);
            for (int i = 0; i < datain.Length; i += 2)
            {
                string sData = datain.Substring(i, 2).ToUpper();
                if (sData == SLIP_ESC)
                {
                    sbData.Append(SLIP_ESC + SLIP_ESC_ESC);
                }
                else if (sData == SLIP_END)
                {
                    sbData.Append(SLIP_ESC + SLIP_ESC_END);
                }
                else
                {
                    sbData.Append(sData);
                }
            }
            sbData.Append(SLIP_END);
            dataout = sbData.ToString();
            return (1);
        }

        /// <summary>
        /// SLIP解包函數
        /// </summary>
        /// <param name="datain">輸入已打包數據的HEX字符串</param>
        /// <param name="dataout">輸出解包後數據字符串</param>
        /// <returns>返回一個-1為失敗，1為成功</returns>
        public int UnPackage(string datain, out string dataout)
        {
            dataout = "";
            //輸入數據為NULL，返回-1
            if (datain == null || datain.Length <= 0)
                return (-1);

            StringBuilder sbData = new StringBuilder();
            // The first and last pairs are dropped without checking that they are C0, so the input
            // must be a whole frame; fewer than four digits makes Substring throw.
            datain = datain.Substring(2, datain.Length - 4);
            for (int i = 0; i < datain.Length; i += 2)
            {
                string s = datain.Substring(i, 2).ToUpper();
                if (s == SLIP_ESC)
                {
                    // A DB in the last position has no following pair, so this Substring throws.
                    string s1 = datain.Substring(i + 2, 2).ToUpper();
                    if (s1 == SLIP_ESC_END)
                    {
                        sbData.Append(SLIP_END);
                        i += 2;
                    }
                    else if (s1 == SLIP_ESC_ESC)
                    {
                        sbData.Append(SLIP_ESC);
                        i += 2;
                    }
                    else
                        sbData.Append(s);
                }
                else
                    sbData.Append(s);
            }

            dataout = sbData.ToString();
            return (1);
        }
    }

    #endregion SLIP 打包解包類
}

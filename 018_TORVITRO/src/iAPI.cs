/*
 * iEvents is a dispatch-only COM event interface with a fixed GUID and no members. iAPI declares
 * the callable operations, which mostly report through an int result and, where there is more to
 * give back, through out or ref parameters. Members prefixed Tcl take the same inputs as their
 * partners but drop the out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace TORVITRO
{
    /// <summary>
    /// The COM events of API: the code raises none.
    /// </summary>
    [Guid("6C1D3F6E-2B0A-4E7C-9E51-7F0D2C4B8A11")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iEvents
    {
    }

    /// <summary>
    /// The COM interface of API: its public methods.
    /// </summary>
    public interface iAPI
    {
        int FlashVerify(string FileP);
        int EepWrite(string FileP);
        int EepRead(string FileP);
        int EepVerify(string FileP);
        /// <summary>
        /// CfgWrite and this CfgRead take no file, unlike the CfgRead overload below that takes
        /// one.
        /// </summary>
        int CfgWrite();
        int CfgRead();
        /// <summary>
        /// COM has no overloading, so when exported to a type library this second CfgRead gets a
        /// decorated name such as CfgRead_2; the same applies to the other overloads here.
        /// </summary>
        int CfgRead(string SFile);
        int CfgVerify();
        int CfgLoadDatabase(int Flag);
        int CfgSaveDatabase(int Flag);
        int CfgGetEntry(string xmlPath);
        int CfgSetEntry(string xmlPath);
        int SetActiveFile(string Dfile);
        /// <summary>
        /// The bool flag goes with the SQL text in each Write and Verify method of both the device
        /// and the product groups.
        /// </summary>
        int MSTDeviceWrite(string SQL, bool CUT);
        int MSTDeviceRead(string FilePath);
        int MSTDeviceVerify(string SQL, bool CUT);
        int MSTProductWrite(string SQL, bool CUT);
        int MSTProductRead(string FilePath);
        int MSTProductVerify(string SQL, bool CUT);
        int MSTFileWrite(string Sfile, string Dfile);
        int MSTFileRead(string Sfile, string Dfile);
        int MSTFileVerify(string Sfile, string Dfile);
        int MSTFileCreate(string Dfile);
        int MSTFileDelete(string Dfile);
        /// <summary>
        /// The date comes back through the out string; TclMSTSetTime below takes the same input and
        /// returns only the int.
        /// </summary>
        int MSTSetTime(string dateTime, out string date);
        int TclMSTSetTime(string dateTime);
        int MSTSetPDTime(string dateTime, out string date);
        int TclMSTSetPDTime(string dateTime);
        int MSTConsole(string Command, out string reply);
        int TclMSTConsole(string Command);
        /// <summary>
        /// The new id is handed back as a uint through the out parameter; TclAddDevice takes
        /// nothing and gives only the int.
        /// </summary>
        int AddDevice(out uint deviceID);
        int TclAddDevice();
        /// <summary>
        /// The results come back through the ref array, which the callee may fill in or replace
        /// with a new array; the method itself returns nothing.
        /// </summary>
        void OPTString(string OPT, string Values, string CMD, ref string[] values);
        int AdjustDevice(int Dtype, int Id, int channel, ushort OPT);
        /// <summary>
        /// This overload writes to savePath, while the next returns the same kind of output through
        /// an out string.
        /// </summary>
        void XmlPD(string Values, string savePath);
        void XmlPD(string Values, out string XmlString);
        string XmlPDSet(int CMD, string xmlStr);
        int PDRead(ushort Opt, ushort Cmd, string savePath);
        int PDReadXml(ushort Opt, ushort Cmd, out string XmlString);
        int PDReadRecordNum(out int RecordP, out int RecordI);
        int TclPDReadRecordNum();
        /// <summary>
        /// The two counts come back through RecordP and RecordI, as in PDReadRecordNum.
        /// </summary>
        int PDClearRecordBatch(uint NumPour, uint NumInfo, out int RecordP, out int RecordI);
        int TclPDClearRecordBatch(uint NumPour, uint NumInfo);
        int PDEnableCredit(string xmlStr, out int CreditNum, out int CreditMax);
        int TclPDEnableCredit(string xmlStr);
        int PDReadRaw(string xmlStr, string savePath);
        int PDReadCreditNumber(out int CreditNum, out int CreditMax);
        /// <summary>
        /// Same name as the line above but without out parameters, so it reports only the int
        /// result.
        /// </summary>
        int PDReadCreditNumber();
        int PDReadCreditPosition(ushort Pos, string savePath);
        int PDReadCreditSerial(ushort Ser, string savePath);
        int PDCancelCreditOption(string xmlStr, out int CancelNum, out int LeaveNum);
        int TclPDCancelCreditOption(string xmlStr);
        int PDCancelCreditBatch(ushort Pos, ushort Num, out int CancelNum, out int LeaveNum);
        int TclPDCancelCreditBatch(ushort Pos, ushort Num);
        /// <summary>
        /// The lower-case c in PDcancelCreditSerial and TclPDcancelCreditSerial is part of the
        /// member name callers must use.
        /// </summary>
        int PDcancelCreditSerial(ushort Ser, out int CancelNum, out int LeaveNum);
        int TclPDcancelCreditSerial(ushort Ser);
        int HLModeSet(int Mode);
        int HLComportSet(string portName, int baudRate, int dataBits, string stopBits, string parity);
        int HLNetWorkSet(string ip, int port, int timeout);
        int HLOpen(int flag);
        int HLClose(int flag);
        string CheckFCS(string datain);
        string UnCheckCRC(string datain);
        string LeftToRight(string datain);
        string CheckCRC(string datain);
        string Package(string datain);
        bool CheckMID(string MID, string FCS, string CMD, string CheckValue);
        string FillZero(string datain, int length);
        /// <summary>
        /// One overload takes a DateTime and the other a string, each with the same mode argument.
        /// </summary>
        string FormatDateTime(DateTime date, int mode);
        string FormatDateTime(string date, int mode);
        string UnPackage(string datain);
        byte[] HexStringToByteArray(string s);
        /// <summary>
        /// The int and uint overloads let callers pass ids that fit only in a uint.
        /// </summary>
        string NumberToHex(int num);
        string NumberToHex(uint num);
        int HexToNum(string hex);
        string ByteArrayToHexString(byte[] data);
        byte HexStringToByte(string s);
        string ByteToHexString(byte data);
        byte[] StringToByte(string str);
        string ByteToString(byte[] b);
        string ConvertString(string value, int fromBase, int toBase);
        int DeviceIdGetType(uint Id);
        int ErrorPackage(string ErrorCode);
        string Version();
        int SCDataBaseSet(string ConnectionString);
        int ConfigDirSet(string configFilePath);
        void CancelVoid();
        /// <summary>
        /// APIProcess hands its status back through an out string, while JallanorAPIProcess returns
        /// a string directly.
        /// </summary>
        void APIProcess(out string status);
        string JallanorAPIProcess();
        int SetWorkMode(int Mode, int flag);
        int SetDeviceType(int Dtype);
        /// <summary>
        /// GetMasterID and GetDeviceId return int, while the Sync and Set methods for the same ids
        /// take uint.
        /// </summary>
        int GetMasterID();
        int SyncMaster(uint masterID);
        int SetMasterId(uint Mid);
        int GetDeviceId();
        int SyncDevice(uint deviceID);
        int SetDeviceId(uint Did);
        int ResetMaster();
        int ResetDevice();
        int StartSync();
        int SetRetryTime(int Retry);
        int SetDuration(int idleDuration, int busyDuration);
        int FlashWrite(string FileP);
        int FlashRead(string FileP);
    }
}

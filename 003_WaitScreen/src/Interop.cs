namespace WaitScreen
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// WM_COPYDATA's payload: the kind of message (1 text, 2 WaitConfig, 3 secondary bar, 4 hide), its size and data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public nint dwData;
        public uint cbData;
        public nint lpData;
    }

    /// <summary>
    /// The layout a parent sends (dwData 2). Positions and sizes are in pixels (-1: leave as is), colours are
    /// COLORREF (uint.MaxValue: do not apply), texts are UTF-16 of 260 characters. Older senders stop at 0x0EB0 (no
    /// progress colours) or 0x0EB8 (no background phrase image).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WaitConfig
    {
        public uint Size;
        public int Mode;
        public short LoadingBigX, LoadingBigY, LoadingBigW, LoadingBigH;
        public short ImgLogoX, ImgLogoY, ImgLogoW, ImgLogoH;
        public short LblVersionX, LblVersionY, LblVersionW, LblVersionH;
        public short LoadingSmallX, LoadingSmallY, LoadingSmallW, LoadingSmallH;
        public short LblMessageX, LblMessageY, LblMessageW, LblMessageH;
        public short PbX, PbY, PbW, PbH;
        public uint LblMessageColor;
        public uint LblVersionColor;
        public uint PanelColor;
        public int Transparent;
        public int CornerRadius;
        public int ProgressPercentOnly;
        public int ProgressMax;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string ImgFundoSource;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string LoadingSource;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string LoadingBigSource;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string LblMessageText;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string LblVersionText;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string LogoSource;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string ImgBravaNorSource;
        public short PbBarraX, PbBarraY, PbBarraW, PbBarraH;
        public short ImgBravaNorX, ImgBravaNorY, ImgBravaNorW, ImgBravaNorH;
        public short ImgFraseX, ImgFraseY, ImgFraseW, ImgFraseH;
        public int PbBarraMax;
        public uint PbBarraFgColor;
        public uint PbBarraBgColor;
        // 0x0EB0
        public uint ProgressFgColor;
        public uint ProgressBgColor;
        // 0x0EB8
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string ImgFraseSource;
    }

    public partial class MainWindow
    {
        /// <summary>
        /// With its handle: WM_COPYDATA from a lower-integrity parent is let through, the window's messages go to
        /// WndProc, and the parent's moves are followed.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = (HwndSource)PresentationSource.FromVisual(this);
            ChangeWindowMessageFilterEx(source.Handle, WM_COPYDATA, MSGFLT_ALLOW, IntPtr.Zero);
            source.AddHook(WndProc);
            StartParentTracking();
        }
    }
}

/*
 * Receives WM_COPYDATA commands from a parent process and applies them to the wait window on the
 * UI thread: dwData 1 sets the message text, 2 applies a layout and appearance config, 3 sets text
 * and advances a secondary bar, and 4 hides the window. The window refuses to appear until the
 * first config or message sets _readyToShow. Text messages step the main progress, and the config
 * decides which progress controls exist. At startup, command-line arguments choose the monitor to
 * centre on and an optional parent window, which the window can be owned by or embedded in and
 * then follow through a location-change WinEvent hook. OnClosed removes that hook and the thread
 * message filter.
 */
namespace WaitScreen
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    // Escuta WM_COPYDATA vindo de um processo-pai arbitrario.
    public partial class MainWindow : Window
    {
        private const int WM_SHOWWINDOW = 0x0018;
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;
        private const int MA_NOACTIVATE = 3;

        /// <summary>
        /// Window-procedure hook. Messages it does not match return zero with handled left false,
        /// so WPF still processes them. For an accepted WM_COPYDATA it returns 1, which is the
        /// result the sender's SendMessage sees.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            // Nao aparece antes da primeira configuracao
            if (msg == WM_SHOWWINDOW && wParam.ToInt32() != 0 && !_readyToShow)
            {
                handled = true;
                return IntPtr.Zero;
            }

            // MA_NOACTIVATE lets clicks reach the window without activating it, so focus stays
            // with whatever window had it.
            if (msg == WM_MOUSEACTIVATE)
            {
                handled = true;
                return MA_NOACTIVATE;
            }

            // Ignora o fechamento pelo menu de sistema / Alt+F4
            if (msg == WM_SYSCOMMAND && (wParam.ToInt64() & 0xFFF0) == SC_CLOSE)
            {
                handled = true;
                return IntPtr.Zero;
            }

            if (msg != WM_COPYDATA) return IntPtr.Zero;

            bool ok = ProcessCopyData(lParam);
            if (ok) handled = true;
            return ok ? 1 : 0;
        }

        /// <summary>
        /// Reads the COPYDATASTRUCT behind lParam and dispatches on dwData, returning true only
        /// when the command was accepted. Dispatcher.Invoke runs the UI work synchronously, so the
        /// result reflects the finished update.
        /// </summary>
        private bool ProcessCopyData(nint lParam)
        {
            if (lParam == IntPtr.Zero)
                return false;

            CopyDataStruct cds;
            try { cds = Marshal.PtrToStructure<CopyDataStruct>(lParam); }
            catch (Exception ex)
            {
                DbgLog($"HwndHook: PtrToStructure falhou: {ex.Message}");
                return false;
            }

            // Ocultar a janela sem fechar/restaurar o processo (sem flash)
            if ((uint)(long)cds.dwData == 4)
            {
                _isHidden = true;
                Dispatcher.Invoke(Hide);
                return true;
            }

            // Commands 1 to 3 need a payload; an empty or null buffer is rejected here.
            if (cds.cbData == 0 || cds.lpData == IntPtr.Zero) return false;

            // Exceptions from marshalling or from the UI updates become a logged false result
            // instead of escaping into the message loop.
            try
            {
                switch ((uint)(long)cds.dwData)
                {
                    case 1:
                        return HandleTextMessage(cds);
                    case 2:
                        return HandleConfigMessage(cds);
                    case 3:
                        return HandleBarraTextMessage(cds);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                DbgLog($"HwndHook: excecao em dwData=0x{(uint)(long)cds.dwData:X}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// cbData is a byte count and the text is UTF-16, so an odd trailing byte is dropped: 11
        /// bytes give 5 characters, and 1 byte gives none and is rejected. Trailing NULs are
        /// trimmed, so senders may include a terminator.
        /// </summary>
        private bool HandleTextMessage(CopyDataStruct cds)
        {
            int charCount = (int)(cds.cbData / 2);
            if (charCount <= 0) return false;

            string text = Marshal.PtrToStringUni(cds.lpData, charCount)?.TrimEnd('\0') ?? string.Empty;

            // A hidden window is shown again and its animation restarted before the text is set;
            // UpdateMessage also advances the main progress.
            Dispatcher.Invoke(() =>
            {
                if (_isHidden)
                {
                    _isHidden = false;
                    Show();
                    ResumeAnimations();
                }
                EnsureVisible();
                UpdateMessage(text);
            });
            return true;
        }

        // Formato: uint32 max (0 = reusar o atual) + UTF-16LE text
        private bool HandleBarraTextMessage(CopyDataStruct cds)
        {
            if (cds.cbData < 4) return false;

            uint maxOverride = (uint)Marshal.ReadInt32(cds.lpData);
            int charCount = (int)((cds.cbData - 4) / 2);
            if (charCount <= 0) return false;

            string text = Marshal.PtrToStringUni(IntPtr.Add(cds.lpData, 4), charCount)?.TrimEnd('\0') ?? string.Empty;

            bool handled = false;

            Dispatcher.Invoke(() =>
            {
                if (_isHidden)
                {
                    _isHidden = false;
                    Show();
                    ResumeAnimations();
                }
                EnsureVisible();
                // The result comes back from the UI thread through the captured variable. It is
                // false when no main progress control is visible, although the window has still
                // been shown.
                handled = UpdateBarra(text, maxOverride);
            });

            return handled;
        }

        /// <summary>
        /// The first 4 bytes are read as the payload's size field and must equal the current struct
        /// size, or one of the two older sizes handled by ReadConfigPrefix. cbData must cover the
        /// claimed size so the copy stays inside the sent buffer.
        /// </summary>
        private bool HandleConfigMessage(CopyDataStruct cds)
        {
            // cbData >= 4 antes de Marshal.ReadInt32
            int cfgSize = Marshal.SizeOf<WaitConfig>();
            uint payloadSize = cds.cbData >= 4
                ? (uint)Marshal.ReadInt32(cds.lpData)
                : 0;

            WaitConfig cfg;
            if (payloadSize == (uint)cfgSize && cds.cbData >= (uint)cfgSize)
            {
                // Formato atual
                cfg = Marshal.PtrToStructure<WaitConfig>(cds.lpData);
            }
            else if ((payloadSize == 0x0EB0 || payloadSize == 0x0EB8) && cds.cbData >= payloadSize)
            {
                // WaitConfig legado - os bytes ausentes no buffer local ficam em seu
                // valor default.
                cfg = ReadConfigPrefix(cds.lpData, (int)payloadSize);
            }
            else
            {
                // A size mismatch still makes the window visible but reports the command as not
                // handled.
                DbgLog($"HandleConfigMessage: Size esperado {cfgSize}, 0x0EB0 ou 0x0EB8, recebido {payloadSize} - ignorado");
                Dispatcher.Invoke(EnsureVisible);
                return false;
            }

            Dispatcher.Invoke(() =>
            {
                // wasHidden becomes ApplyConfig's restoring flag, so re-showing after a hide keeps
                // the progress count already reached.
                bool wasHidden = _isHidden;
                if (_isHidden)
                {
                    _isHidden = false;
                    Show();
                    ResumeAnimations();
                }
                ApplyConfig(cfg, wasHidden);
            });
            return true;
        }

        /// <summary>
        /// Each text message advances the main progress by one, capped at _pbMax; the visibility
        /// test looks at the control the current mode uses. With _pbMax 4, the fourth message
        /// reaches 4 and a fifth changes only the text.
        /// </summary>
        private void UpdateMessage(string text)
        {
            LblMessage.Text = text;

            bool pbVisible = _progressPercentOnly
                ? Pb.Visibility == Visibility.Visible
                : PbBar.Visibility == Visibility.Visible;
            if (pbVisible && _pbValue < _pbMax)
            {
                _pbValue++;
                if (_progressPercentOnly) UpdatePbText();
                else PbBar.Value = _pbValue;
            }
        }

        // returns false se nenhum progresso esta visivel (sem setar LblMessage)
        private bool UpdateBarra(string text, uint maxOverride = 0)
        {
            if (PbBar.Visibility != Visibility.Visible && Pb.Visibility != Visibility.Visible)
                return false;

            if (maxOverride > 0)
            {
                _pbBarraMax = maxOverride;
                _pbBarraValue = 0;
                PbBarra.Maximum = _pbBarraMax;
                PbBarra.Value = 0;
            }

            LblMessage.Text = text;

            if (_pbBarraMax > 0 && _pbBarraValue < _pbBarraMax)
            {
                if (PbBarra.Visibility != Visibility.Visible)
                    PbBarra.Visibility = Visibility.Visible;

                _pbBarraValue++;
                PbBarra.Value = _pbBarraValue;

                // Hidden rather than Collapsed keeps the bar's layout space, so nothing around it
                // moves when it disappears.
                if (_pbBarraValue >= _pbBarraMax)
                    PbBarra.Visibility = Visibility.Hidden;
            }
            return true;
        }

        private void ResumeAnimations()
        {
            // Only one animation restarts, and the large one is preferred when both report
            // visible.
            if (LoadingBig.Visibility == Visibility.Visible && LoadingBig.HasAnimation)
                LoadingBig.PlayAnimation();
            else if (LoadingSmall.Visibility == Visibility.Visible && LoadingSmall.HasAnimation)
                LoadingSmall.PlayAnimation();
        }

        private void ApplyLoadingBig()
        {
            // Mostra so o loading central e esconde o logo, a versao e o loading
            // compacto.
            LoadingBig.Visibility = Visibility.Visible;
            LoadingSmall.Visibility = Visibility.Collapsed;
            ImgLogo.Visibility = Visibility.Collapsed;
            LblVersion.Visibility = Visibility.Collapsed;
            LblMessage.Visibility = Visibility.Visible;
            ImgBravaNor.Visibility = Visibility.Visible;
            ImgFrase.Visibility = Visibility.Visible;
        }

        private void ApplyLoading()
        {
            // Mostra o bloco compacto (loading, logo, versao e mensagem) e esconde
            // o loading central.
            LoadingBig.Visibility = Visibility.Collapsed;
            LoadingSmall.Visibility = Visibility.Visible;
            ImgLogo.Visibility = Visibility.Visible;
            LblVersion.Visibility = Visibility.Visible;
            LblMessage.Visibility = Visibility.Visible;
            ImgBravaNor.Visibility = Visibility.Visible;
            ImgFrase.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies a full config. uint.MaxValue in a color field, a negative bound, or an empty
        /// text or path means the current value is kept. The background image is set before the
        /// transparency check, because that check reads ImgFundo.Source.
        /// </summary>
        private void ApplyConfig(WaitConfig cfg, bool restoring = false)
        {
            Opacity = 1.0;
            // Setting _readyToShow here is what lets WM_SHOWWINDOW through from now on.
            _readyToShow = true;

            string path;

            // LblMessage e o Pb compartilham a cor de LblMessageColor.
            uint lblColor = cfg.LblMessageColor;
            if (lblColor != uint.MaxValue)
            {
                SolidColorBrush lblBrush = new SolidColorBrush(ColorFromRef(lblColor));
                LblMessage.Foreground = lblBrush;
                Pb.Foreground = lblBrush;
            }

            uint versionColor = cfg.LblVersionColor;
            if (versionColor != uint.MaxValue)
            {
                LblVersion.Foreground = new SolidColorBrush(ColorFromRef(versionColor));
            }

            // mode 0 = Loading, outro = LoadingBig
            if (cfg.Mode == 0) ApplyLoading();
            else ApplyLoadingBig();

            ApplyBounds(LoadingBig, cfg.LoadingBigX, cfg.LoadingBigY, cfg.LoadingBigW, cfg.LoadingBigH);
            ApplyBounds(ImgLogo, cfg.ImgLogoX, cfg.ImgLogoY, cfg.ImgLogoW, cfg.ImgLogoH);
            ApplyBounds(LblVersion, cfg.LblVersionX, cfg.LblVersionY, cfg.LblVersionW, cfg.LblVersionH);
            ApplyBounds(LoadingSmall, cfg.LoadingSmallX, cfg.LoadingSmallY, cfg.LoadingSmallW, cfg.LoadingSmallH);
            ApplyBounds(LblMessage, cfg.LblMessageX, cfg.LblMessageY, cfg.LblMessageW, cfg.LblMessageH);
            ApplyBounds(Pb, cfg.PbX, cfg.PbY, cfg.PbW, cfg.PbH);
            // Pb and PbBar share one slot, because the progress block below makes only one of them
            // visible.
            ApplyBounds(PbBar, cfg.PbX, cfg.PbY, cfg.PbW, cfg.PbH);
            ApplyBounds(PbBarra, cfg.PbBarraX, cfg.PbBarraY, cfg.PbBarraW, cfg.PbBarraH);
            ApplyBounds(ImgBravaNor, cfg.ImgBravaNorX, cfg.ImgBravaNorY, cfg.ImgBravaNorW, cfg.ImgBravaNorH);
            ApplyBounds(ImgFrase, cfg.ImgFraseX, cfg.ImgFraseY, cfg.ImgFraseW, cfg.ImgFraseH);

            // vazio limpa qualquer fundo antigo
            path = Trim(cfg.ImgFundoSource);
            SetFundo(path);

            // A transparent window without a background image also collapses ImgBravaNor and
            // ImgFrase.
            if (cfg.Transparent != 0)
            {
                RootBorder.Background = Brushes.Transparent;
                Background = Brushes.Transparent;
                if (ImgFundo.Source == null)
                {
                    ImgBravaNor.Visibility = Visibility.Collapsed;
                    ImgFrase.Visibility = Visibility.Collapsed;
                }
            }
            else if (cfg.PanelColor != uint.MaxValue)
            {
                RootBorder.Background = new SolidColorBrush(ColorFromRef(cfg.PanelColor));
            }
            else if (IsTransparent(RootBorder.Background))
            {
                RootBorder.Background = new SolidColorBrush(ColorFromRef(0x1431C6U));
            }

            RootBorder.CornerRadius = new CornerRadius(cfg.CornerRadius);

            path = Trim(cfg.LoadingSource);
            // The animations and texts are replaced only when the config supplies a usable value;
            // otherwise the previous ones stay.
            if (path.Length > 0 && File.Exists(path))
                LoadingSmall.LoadFromFile(path);

            path = Trim(cfg.LoadingBigSource);
            if (path.Length > 0 && File.Exists(path))
                LoadingBig.LoadFromFile(path);

            path = Trim(cfg.LblMessageText);
            if (path.Length > 0) LblMessage.Text = path;

            path = Trim(cfg.LblVersionText);
            if (path.Length > 0) LblVersion.Text = path;

            SetImage(ImgLogo, Trim(cfg.LogoSource));
            SetImage(ImgBravaNor, Trim(cfg.ImgBravaNorSource));
            SetImage(ImgFrase, Trim(cfg.ImgFraseSource));

            // progressMax == 0 = sem barra de progresso.
            _progressPercentOnly = cfg.ProgressPercentOnly != 0;

            // Example of restoring: after a hide at 3 of 10, a config with ProgressMax 10 keeps
            // _pbValue at 3 instead of resetting it to 0.
            if (cfg.ProgressMax > 0)
            {
                _pbMax = cfg.ProgressMax;
                if (!restoring) _pbValue = 0; // preserva o andamento real em reativacao
                if (_progressPercentOnly)
                {
                    Pb.Visibility = Visibility.Visible;
                    PbBar.Visibility = Visibility.Collapsed;
                    UpdatePbText();
                }
                else
                {
                    PbBar.Visibility = Visibility.Visible;
                    PbBar.Maximum = _pbMax;
                    PbBar.Value = _pbValue;
                    Pb.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                Pb.Visibility = Visibility.Collapsed;
                PbBar.Visibility = Visibility.Collapsed;
            }

            // The secondary bar exists only together with the main progress. It starts collapsed
            // and is made visible by the first UpdateBarra call; setting _pbBarraMax to 0 turns
            // its counting off there.
            if (cfg.PbBarraMax > 0 && cfg.ProgressMax > 0)
            {
                _pbBarraMax = cfg.PbBarraMax;
                _pbBarraValue = 0;
                PbBarra.Visibility = Visibility.Collapsed;
                PbBarra.Maximum = _pbBarraMax;
                PbBarra.Value = 0;
            }
            else
            {
                _pbBarraMax = 0;
                PbBarra.Visibility = Visibility.Collapsed;
            }

            if (cfg.ProgressFgColor != uint.MaxValue)
                PbBar.Foreground = new SolidColorBrush(ColorFromRef(cfg.ProgressFgColor));
            if (cfg.ProgressBgColor != uint.MaxValue)
                PbBar.Background = new SolidColorBrush(ColorFromRef(cfg.ProgressBgColor));
            if (cfg.PbBarraFgColor != uint.MaxValue)
                PbBarra.Foreground = new SolidColorBrush(ColorFromRef(cfg.PbBarraFgColor));
            if (cfg.PbBarraBgColor != uint.MaxValue)
                PbBarra.Background = new SolidColorBrush(ColorFromRef(cfg.PbBarraBgColor));
        }

        // Garante que a janela esta visivel. ApplyConfig faz o mesmo
        // (Opacity=1 + _readyToShow=true).
        private void EnsureVisible()
        {
            // Only the first call does anything, so later messages cannot undo a transparent
            // background chosen by a config.
            if (_readyToShow) return;
            Opacity = 1.0;
            _readyToShow = true;
            if (IsTransparent(RootBorder.Background))
                RootBorder.Background = new SolidColorBrush(ColorFromRef(0x1431C6U));
        }

        private void UpdatePbText()
        {
            // Math.Round uses banker's rounding: 2 of 3 gives 66.67, shown as 67%, but 1 of 8
            // gives 12.5, shown as 12%. A zero max shows 0%.
            int pct = _pbMax > 0 ? (int)Math.Round(_pbValue / _pbMax * 100) : 0;
            Pb.Text = $"{pct}%";
        }

        // valor negativo = "nao aplicar" (o element do XAML mantem o seu valor).
        private static void ApplyBounds(FrameworkElement el, short x, short y, short w, short h)
        {
            // Right and bottom margins are always zeroed, so position comes only from the left and
            // top offsets; x = -1 and y = 20 keeps the left margin and sets the top to 20.
            Thickness margin = el.Margin;
            el.Margin = new Thickness(
                x >= 0 ? x : margin.Left,
                y >= 0 ? y : margin.Top,
                0,
                0);

            if (w >= 0) el.Width = w;
            if (h >= 0) el.Height = h;
        }

        // Formato COLORREF: 0x00BBGGRR (byte baixo = R, byte alto = B).
        private static Color ColorFromRef(uint colorRef)
        {
            // For example, 0x0000FF gives pure red. Alpha is always opaque, because FromRgb sets
            // it to 255.
            byte r = (byte)(colorRef & 0xFF);
            byte g = (byte)((colorRef >> 8) & 0xFF);
            byte b = (byte)((colorRef >> 16) & 0xFF);
            return Color.FromRgb(r, g, b);
        }

        private static string Trim(string s)
        {
            // Fixed-size strings arrive padded with NULs; mapping null to empty lets callers test
            // Length directly.
            if (s == null) return string.Empty;
            return s.TrimEnd('\0');
        }

        // Le apenas `prefix` bytes (o tamanho serializado por origens WaitConfig
        // legadas) no buffer local, deixando os campos ausentes zerados. As cores
        // de progresso recebem uint.MaxValue ("nao aplicar") quando ausentes.
        private static WaitConfig ReadConfigPrefix(IntPtr src, int prefix)
        {
            int totalSize = Marshal.SizeOf<WaitConfig>();
            // The managed buffer starts zeroed, so fields past the prefix read as zero. It is
            // copied through unmanaged memory because PtrToStructure needs a pointer.
            byte[] buf = new byte[totalSize];
            Marshal.Copy(src, buf, 0, prefix);

            IntPtr dst = Marshal.AllocHGlobal(totalSize);
            try
            {
                Marshal.Copy(buf, 0, dst, totalSize);
                WaitConfig cfg = Marshal.PtrToStructure<WaitConfig>(dst);
                // Size is rewritten to the current size; only the shorter of the two accepted
                // prefixes gets its main progress colors reset to "do not apply".
                cfg.Size = (uint)totalSize;
                if (prefix < 0x0EB8)
                {
                    cfg.ProgressFgColor = uint.MaxValue;
                    cfg.ProgressBgColor = uint.MaxValue;
                }
                return cfg;
            }
            finally
            {
                Marshal.FreeHGlobal(dst);
            }
        }

        // Sem "fundo" visivel: ou Background e nulo, ou e totalmente transparente
        private static bool IsTransparent(Brush brush)
        {
            if (brush == null) return true;
            // Any non-solid brush, such as a gradient, counts as visible.
            return brush is SolidColorBrush solid && solid.Color.A == 0;
        }

        private static void SetImage(Image img, string path)
        {
            // An empty path, a missing file or a failed load leaves the image already shown.
            if (path.Length == 0) return;
            if (!File.Exists(path)) return;

            BitmapImage src = LoadBitmap(path);
            if (src != null)
                img.Source = src;
        }

        private void SetFundo(string path)
        {
            // Sem arquivo, some (null = collapsed)
            BitmapImage src = path.Length > 0 && File.Exists(path) ? LoadBitmap(path) : null;
            ImgFundo.Source = src;
            ImgFundo.Visibility = src != null ? Visibility.Visible : Visibility.Collapsed;
        }

        // Novo BitmapImage por chamada, carregado por inteiro (OnLoad)
        private static BitmapImage LoadBitmap(string path)
        {
            try
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not kept open. Freeze
                // makes the bitmap immutable and usable from any thread. Relative paths resolve
                // against the current directory.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.UriSource = new Uri(Path.GetFullPath(path), UriKind.Absolute);
                img.EndInit();
                img.Freeze();
                return img;
            }
            catch (Exception ex)
            {
                DbgLog($"LoadBitmap: falhou para {path}: {ex.Message}");
                return null;
            }
        }

        private void CenterOnOwnerMonitor()
        {
            nint ownerHwnd = IntPtr.Zero;
            int monitorIndex = -1;

            string[] args = Environment.GetCommandLineArgs();
            // The loop stops one short of the end because each flag reads the next argument; a
            // flag in last position is ignored. When both are given, --monitor takes precedence
            // over --owner-hwnd.
            for (int i = 0; i < args.Length - 1; i++)
            {
                int mi;
                if (args[i].Equals("--monitor", StringComparison.OrdinalIgnoreCase) && int.TryParse(args[i + 1], out mi))
                    monitorIndex = mi;
                else
                {
                    long hw;
                    if (args[i].Equals("--owner-hwnd", StringComparison.OrdinalIgnoreCase)
                        && long.TryParse(args[i + 1], out hw))
                        ownerHwnd = new IntPtr(hw);
                }
            }

            nint hMonitor;
            if (monitorIndex >= 0)
                hMonitor = GetMonitorByIndex(monitorIndex);
            else
                hMonitor = ownerHwnd != IntPtr.Zero
                    ? MonitorFromWindow(ownerHwnd, MONITOR_DEFAULTTONEAREST)
                    : MonitorFromWindow(IntPtr.Zero, MONITOR_DEFAULTTOPRIMARY);

            if (hMonitor == IntPtr.Zero) return;

            MONITORINFO mi2 = new MONITORINFO { cbSize = (uint)Marshal.SizeOf<MONITORINFO>() };
            if (!GetMonitorInfo(hMonitor, ref mi2)) return;

            uint dpiX = 96, dpiY = 96;
            GetDpiForMonitor(hMonitor, MDT_EFFECTIVE_DPI, ref dpiX, ref dpiY);
            // The work area is in physical pixels and WPF positions in device-independent units.
            // At 192 DPI the scale is 2, so a work area 3840 pixels wide becomes 1920 units, and a
            // 400-unit window gets Left = areaLeft + 760.
            double scaleX = dpiX / 96.0;
            double scaleY = dpiY / 96.0;

            W32RECT work = mi2.rcWork;
            double areaLeft = work.Left / scaleX;
            double areaTop = work.Top / scaleY;
            double areaW = (work.Right - work.Left) / scaleX;
            double areaH = (work.Bottom - work.Top) / scaleY;

            Left = areaLeft + (areaW - Width) / 2;
            Top = areaTop + (areaH - Height) / 2;
            // Manual start location keeps WPF from overriding the Left and Top set here.
            WindowStartupLocation = WindowStartupLocation.Manual;
        }

        private static nint GetMonitorByIndex(int index)
        {
            // Indexes follow the order in which EnumDisplayMonitors reports monitors; an index out
            // of range falls back to the primary monitor.
            List<nint> monitors = new List<nint>();
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                (nint hMon, nint _, nint _, nint _) => { monitors.Add(hMon); return true; },
                IntPtr.Zero);

            return index >= 0 && index < monitors.Count
                ? monitors[index]
                : MonitorFromWindow(IntPtr.Zero, MONITOR_DEFAULTTOPRIMARY);
        }

        private void ReadParentArgs()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
            {
                long hw;
                if (args[i].Equals("--parent-hwnd", StringComparison.OrdinalIgnoreCase)
                    && long.TryParse(args[i + 1], out hw))
                {
                    _parentHwnd = new IntPtr(hw);
                }
                else if (args[i].Equals("--parent-mode", StringComparison.OrdinalIgnoreCase))
                {
                    // Any value other than child, such as owned, leaves owned mode in effect.
                    _parentIsChildMode = args[i + 1].Equals("child", StringComparison.OrdinalIgnoreCase);
                }
            }

            // A handle that is absent or no longer a window is discarded, and the window keeps its
            // default Topmost and no owner.
            if (_parentHwnd == IntPtr.Zero || !IsWindow(_parentHwnd))
            {
                _parentHwnd = IntPtr.Zero;
                return;
            }

            Topmost = false;
            // In owned mode the window stays above its owner and is hidden along with it when the
            // owner is minimized. In child mode no owner is set, and FollowParent then acts only
            // if the window's parent is this handle.
            if (!_parentIsChildMode)
                new WindowInteropHelper(this).Owner = _parentHwnd;
        }

        private void StartParentTracking()
        {
            if (_parentHwnd == IntPtr.Zero) return;

            // GetWindowThreadProcessId returns the thread id, stored in hWnd, and passes the
            // process id out. Passing both limits the hook to events raised by the parent's
            // thread.
            uint hWnd = GetWindowThreadProcessId(_parentHwnd, out uint pid);

            _winEventProc = OnParentWinEvent;
            // An out-of-context hook calls back on this thread through its message loop, so
            // OnParentWinEvent runs on the UI thread.
            _winEventHook = SetWinEventHook(
                EVENT_OBJECT_LOCATIONCHANGE, EVENT_OBJECT_LOCATIONCHANGE,
                IntPtr.Zero, _winEventProc, pid, hWnd,
                WINEVENT_OUTOFCONTEXT);

            if (!_parentIsChildMode)
                FollowParent();
        }

        private void OnParentWinEvent(nint hWinEventHook, uint eventType, nint hwnd,
            int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // Only location changes of a window object itself are used; events for child objects
            // such as the caret are dropped. The parent's root ancestor is also accepted, because
            // moving the top-level window moves the parent's client area.
            if (idObject != OBJID_WINDOW || idChild != 0) return;
            if (hwnd != _parentHwnd && hwnd != GetAncestor(_parentHwnd, GA_ROOT)) return;
            FollowParent();
        }

        private void FollowParent()
        {
            if (_parentHwnd == IntPtr.Zero || !IsWindow(_parentHwnd)) return;

            nint hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd == IntPtr.Zero) return;

            if (!GetClientRect(_parentHwnd, out W32RECT client)) return;

            int width = client.Right - client.Left;
            int height = client.Bottom - client.Top;
            // An empty client area, such as that of a minimized parent, leaves the window where it
            // is.
            if (width <= 0 || height <= 0) return;

            if (_parentIsChildMode)
            {
                // As a child window it sits at the parent client area's origin, so only its size
                // needs to follow.
                if (GetParent(hWnd) != _parentHwnd) return;
                SetWindowPos(hWnd, IntPtr.Zero, 0, 0, width, height,
                    SWP_NOZORDER | SWP_NOACTIVATE);
                return;
            }

            W32POINT topLeft = default;
            // In owned mode the client origin is converted to screen coordinates, so the window
            // covers exactly the parent's client area, in physical pixels.
            ClientToScreen(_parentHwnd, ref topLeft);
            SetWindowPos(hWnd, IntPtr.Zero, topLeft.X, topLeft.Y, width, height,
                SWP_NOZORDER | SWP_NOACTIVATE);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_winEventHook != IntPtr.Zero)
                UnhookWinEvent(_winEventHook);

            // ThreadFilterMessage is a static event and would otherwise keep a reference to this
            // window after it closes.
            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
            LoadingBig.Unload();
            LoadingSmall.Unload();
            base.OnClosed(e);
        }
    }
}

/*
 * Wraps a single DorlaVo instance behind a COM-visible object and turns each call into an integer
 * status, a string, or a typed CashOperationResult, catching every exception. Initialize must
 * succeed before anything else works; until then, and after Shutdown or Dispose, calls return -1,
 * an empty string or Failure(-1). Most methods hold _lock for the whole device call, so those
 * calls run one at a time. Payment, CashIn, CashOut and CancelCashOperation only read the instance
 * under the lock and then call it outside the lock. Disposal is permanent, so the object cannot be
 * initialized again afterwards.
 */
using System;
using System.Runtime.InteropServices;
using PrideVia.Core.Contracts;

namespace PrideVia
{
    /// <summary>
    /// Objecto COM de entrada da biblioteca.
    /// Os métodos devolvem 0 em caso de sucesso e -1 em caso de erro.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Library : ILibrary, IDisposable
    {
        /// <summary>
        /// Guards both app and _disposed; every read or replacement of either happens inside lock
        /// on this object.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Null before a successful Initialize, after a failed one and after Dispose.
        /// </summary>
        private DorlaVo app;
        /// <summary>
        /// Once set it is never cleared, so Initialize also refuses to run on a disposed object.
        /// </summary>
        private bool _disposed;

        /// <summary>Inicializa a aplicação com o URL base, a opção de fundo e o idioma.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Initialize(
            [MarshalAs(UnmanagedType.LPWStr)] string BaseURL,
            [MarshalAs(UnmanagedType.I4)] int ShowBackground,
            [MarshalAs(UnmanagedType.LPWStr)] string LanguageCode)
        {
            lock (_lock)
            {
                // Initialize after Shutdown returns -1 instead of building a new instance.
                if (_disposed)
                    return -1;

                try
                {
                    // Re-initializing disposes the previous instance first, so this object holds
                    // at most one connection at a time.
                    if (app != null)
                    {
                        app.Dispose();
                        app = null;
                    }
                    // Any non-zero ShowBackground counts as true, e.g. both 1 and -1 enable the
                    // background.
                    app = new DorlaVo(BaseURL, ShowBackground != 0, LanguageCode);
                    return 0;
                }
                catch (Exception)
                {
                    // If the constructor throws, app is already null, so every later call fails
                    // with -1 until Initialize succeeds.
                    return -1;
                }
            }
        }

        /// <summary>Abre o backoffice com todas as permissões (0 = OK, <c>-1</c> se erro).</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Backoffice()
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    // Same path as BackofficeWithPermissions, but always with AllowAll.
                    app.ShowBackoffice(BackofficePermissions.AllowAll);
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>Abre o backoffice com as permissões indicadas.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int BackofficeWithPermissions([In] in BackofficePermissions permissions)
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    // The permissions arrive as an in (read-only reference) parameter and are
                    // passed on unchanged.
                    app.ShowBackoffice(permissions);
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>Abre o assistente de recolha.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Collect()
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    app.Collect();
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Pagamento do valor <paramref name="amountCents"/> em cêntimos; devolve o código da aplicação ou -1 em caso de erro.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Dispense([MarshalAs(UnmanagedType.I4)] int amountCents)
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    // The DorlaVo code is returned as is; -1 comes from here only for a missing
                    // instance or an exception, but the code itself may also be -1.
                    return app.Dispense(amountCents);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>Recolha do valor indicado em cêntimos.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int CollectAmount([MarshalAs(UnmanagedType.I4)] int amountCents)
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    return app.CollectAmount(amountCents);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>Detalhe da última recolha para uso COM.</summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        public string LastCollectDetail()
        {
            lock (_lock)
            {
                // The return type is a BSTR, so failure is an empty string rather than -1; callers
                // cannot tell failure apart from an empty detail.
                if (_disposed || app == null)
                    return string.Empty;

                try
                {
                    return app.LastCollectDetail();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>Fecho formal da recolha anterior no equipamento.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int HandOverCollect()
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    return app.HandOverCollect();
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>Recolha com destino e esvaziamento de cofres; devolve os valores guardados e retidos.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int CollectAmountWithOptions(
            [MarshalAs(UnmanagedType.I4)] int amountCents,
            [MarshalAs(UnmanagedType.I4)] int destination,
            [MarshalAs(UnmanagedType.I4)] int emptySafes,
            [MarshalAs(UnmanagedType.I4)] out int storedCents,
            [MarshalAs(UnmanagedType.I4)] out int heldCents)
        {
            // The out values must be assigned before the early -1 return, so a caller that gets -1
            // before the call starts sees zeros.
            storedCents = 0;
            heldCents = 0;
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    // A non-zero emptySafes becomes true; destination is passed through without
                    // being checked here.
                    return app.CollectAmountWithOptions(amountCents, destination, emptySafes != 0, out storedCents, out heldCents);
                }
                catch (Exception)
                {
                    // Out parameters are references, so DorlaVo may have written partial values
                    // before throwing; resetting them makes any failure report 0 stored and 0
                    // held.
                    storedCents = 0;
                    heldCents = 0;
                    return -1;
                }
            }
        }

        /// <summary>
        /// Pagamento com resultado tipado para aplicações .NET.
        /// </summary>
        public CashOperationResult Payment([MarshalAs(UnmanagedType.I4)] int amountCents)
        {
            // Runs outside _lock through ExecuteCashOperation, so a concurrent CancelCashOperation
            // is not blocked by this call.
            return ExecuteCashOperation(amountCents, (currentApp, amount) => currentApp.Payment(amount));
        }

        /// <summary>Adiciona uma entrada ao histórico de transações da aplicação.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int RecordTransaction(
            [MarshalAs(UnmanagedType.LPWStr)] string operation,
            [MarshalAs(UnmanagedType.LPWStr)] string resultCode,
            [MarshalAs(UnmanagedType.LPWStr)] string resultText,
            [MarshalAs(UnmanagedType.Bool)] bool success,
            [MarshalAs(UnmanagedType.I4)] int depositedCents,
            [MarshalAs(UnmanagedType.I4)] int dispensedCents,
            [MarshalAs(UnmanagedType.I4)] int collectedCents,
            [MarshalAs(UnmanagedType.LPWStr)] string denominationsJson)
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    // The strings, including denominationsJson, are passed to DorlaVo without any
                    // checks here.
                    app.RecordTransaction(operation, resultCode, resultText, success,
                        depositedCents, dispensedCents, collectedCents, denominationsJson);
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Cancela uma operação de pagamento, depósito ou recolha em curso no equipamento.
        /// Retorna o código da aplicação ou -1 (erro).
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int CancelCashOperation()
        {
            // The lock is held only while reading the instance. That lets the cancel reach the
            // device while Payment, CashIn or CashOut is still running, but not while a method
            // that keeps the lock is in progress.
            DorlaVo currentApp = GetCurrentApp();
            if (currentApp == null)
                return -1;

            try
            {
                return currentApp.CancelCashOperation();
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Depósito com resultado tipado para aplicações .NET.
        /// </summary>
        public CashOperationResult CashIn([MarshalAs(UnmanagedType.I4)] int amountCents)
        {
            return ExecuteCashOperation(amountCents, (currentApp, amount) => currentApp.CashIn(amount));
        }

        /// <summary>
        /// Recolha com resultado tipado para aplicações .NET.
        /// </summary>
        public CashOperationResult CashOut([MarshalAs(UnmanagedType.I4)] int amountCents)
        {
            return ExecuteCashOperation(amountCents, (currentApp, amount) => currentApp.CashOut(amount));
        }

        /// <summary>Define o operador activo da sessão no histórico.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int SetEmployee(
            [MarshalAs(UnmanagedType.LPWStr)] string EmployeeId,
            [MarshalAs(UnmanagedType.LPWStr)] string EmployeeName)
        {
            lock (_lock)
            {
                if (_disposed || app == null)
                    return -1;

                try
                {
                    app.SetEmployee(EmployeeId, EmployeeName);
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Shared path for the typed operations: read the instance under the lock, run the delegate
        /// outside it, and map a missing instance or any exception to Failure(-1).
        /// </summary>
        private CashOperationResult ExecuteCashOperation(int amountCents, Func<DorlaVo, int, CashOperationResult> operation)
        {
            DorlaVo currentApp = GetCurrentApp();
            if (currentApp == null)
                return CashOperationResult.Failure(-1);

            try
            {
                return operation(currentApp, amountCents);
            }
            catch (Exception)
            {
                return CashOperationResult.Failure(-1);
            }
        }

        /// <summary>
        /// Returns null both before Initialize and after disposal; callers treat the two cases the
        /// same way.
        /// </summary>
        private DorlaVo GetCurrentApp()
        {
            lock (_lock)
            {
                return _disposed ? null : app;
            }
        }

        /// <summary>Fecha a ligação ao dispositivo; uso no fim na aplicação host.</summary>
        [return: MarshalAs(UnmanagedType.I4)]
        public int Shutdown()
        {
            try
            {
                // Dispose returns early when it has already run, so a second Shutdown still
                // returns 0.
                Dispose();
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Liberta a aplicação e a ligação ao hardware.</summary>
        public void Dispose()
        {
            Dispose(true);
            // All cleanup is done at this point, so the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        /// <summary>Padrão de <see cref="IDisposable"/>.</summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;

                // When called from the finalizer (disposing false), the managed DorlaVo is left
                // alone and only the flag is set.
                if (disposing && app != null)
                {
                    // app is cleared even when its Dispose throws, so disposal is never retried.
                    try { app.Dispose(); } catch { } // Ignorar erros no Dispose
                    app = null;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Only runs when Dispose was never called, and then only marks the object as disposed.
        /// </summary>
        ~Library()
        {
            Dispose(false);
        }
    }
}

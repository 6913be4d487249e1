/*
 * Keeps a cached list of active merchant ids. The list is refreshed from the Lojaifoods table and
 * a remote merchant lookup when it is empty or an hour old. On refresh, each store row gets Status
 * "SIM" when the lookup succeeded and "NÃO" otherwise, and the rows are saved back. The context is
 * built by this service from configuration, not passed in. GetMerchantStates goes through
 * GetMerchantIds, so asking for states can trigger a refresh.
 */
using Microsoft.Extensions.Logging;
using FennoRia.Application.Service;
using FennoRia.Application.Utils;
using FennoRia.Domain.Entities;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;

namespace FennoRia.Persistense.Services
{
    public class MerchantService : IMerchantService
    {
        private readonly VelsaToContext _context;
        private readonly ILogger _logger;
        private readonly IIfoodAuthService _auth;
        /// <summary>
        /// Set at construction, so the first refresh happens because the list starts empty, not
        /// because of age.
        /// </summary>
        private DateTime _lastUpdate;
        private List<string> _merchantIds;
        private object _lock = new object();

        public MerchantService(ILogger logger, IIfoodAuthService auth, IZSConfiguration configuration)
        {
            _logger = logger;
            _context = new VelsaToContext(configuration);
            _merchantIds = new List<string>();
            _auth = auth;
            _lastUpdate = DateTime.Now;
        }

        /// <summary>
        /// The lock makes refresh and read one step. A copy of the cached list is returned, and
        /// a later refresh clears and refills the cached list in place.
        /// </summary>
        public List<string> GetMerchantIds()
        {
            _logger.LogInformation("Buscando lista de lojas ativas...");

            lock (_lock)
            {
                // Refreshes when the list is empty or at least 60 minutes old. If no lookup
                // succeeds, the list stays empty and every call refreshes again.
                if (_merchantIds.Count == 0 || (DateTime.Now - _lastUpdate).TotalMinutes >= 60)
                {
                    try
                    {
                        var lstIfoodLojas = _context.Lojaifoods.ToList();

                        IIfoodService svIfoodService = new IfoodService(_logger, _auth);

                        // The list is cleared before the loop. If an exception stops the loop, the
                        // list keeps only the ids gathered so far and _lastUpdate is not moved, so
                        // the next call retries.
                        _merchantIds.Clear();

                        foreach (var loja in lstIfoodLojas)
                        {
                            var merchant = svIfoodService.GetMerchant(loja.MerchantId);

                            loja.Status = "NÃO";

                            if (merchant.Success)
                            {
                                // Stores the id returned by the lookup rather than the table's
                                // MerchantId.
                                _merchantIds.Add(merchant.Result.id);

                                loja.Status = "SIM";
                            }
                        }

                        _context.UpdateRange(lstIfoodLojas);
                        _context.SaveChanges();

                        _lastUpdate = DateTime.Now;

                        _logger.LogInformation("Atualização da lista de lojas ativas: {count}", _merchantIds.Count);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogCritical(ex, "MerchantService.GetMerchantIds");
                    }
                }

                return new List<string>(_merchantIds);
            }
        }

        /// <summary>
        /// Runs outside the lock, on the copy returned by GetMerchantIds. A merchant whose state
        /// lookup fails or returns null is left out without a log entry.
        /// </summary>
        public List<MerchantIdStates> GetMerchantStates()
        {
            var lst = new List<MerchantIdStates>();
            IIfoodService svIfoodService = new IfoodService(_logger, _auth);

            foreach (var item in GetMerchantIds())
            {
                var state = svIfoodService.MerchantState(item);

                if (state.Success && state.Result != null)
                {
                    lst.Add(new MerchantIdStates()
                    {
                        id = item,
                        state = state.Result
                    });
                }
            }

            return lst;
        }
    }
}

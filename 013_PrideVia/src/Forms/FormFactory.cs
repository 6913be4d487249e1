/*
 * Hands out the six forms by resolving each from the dependency injection container, so callers
 * get them with their constructor dependencies supplied.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace PrideVia.Forms
{
    public class FormFactory : IFormFactory
    {
        /// <summary>
        /// All create methods resolve from this container, and the lifetime each form was
        /// registered with decides whether a call returns a new or shared instance.
        /// </summary>
        private readonly IServiceProvider _provider;

        public FormFactory(IServiceProvider provider)
        {
            _provider = provider;
        }

        public CashInForm CreateCashInForm()
        {
            // Throws InvalidOperationException when the form is unregistered instead of returning
            // null.
            return _provider.GetRequiredService<CashInForm>();
        }

        public CollectForm CreateCollectForm()
        {
            return _provider.GetRequiredService<CollectForm>();
        }

        public DepositForm CreateDepositForm()
        {
            return _provider.GetRequiredService<DepositForm>();
        }

        public DispenseForm CreateDispenseForm()
        {
            return _provider.GetRequiredService<DispenseForm>();
        }

        public ExchangeForm CreateExchangeForm()
        {
            return _provider.GetRequiredService<ExchangeForm>();
        }

        public ReplenishmentForm CreateReplenishmentForm()
        {
            return _provider.GetRequiredService<ReplenishmentForm>();
        }
    }
}

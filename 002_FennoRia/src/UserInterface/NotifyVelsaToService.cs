/*
 * Polls the ordering platform every 30 seconds for order events of the merchants the merchant
 * service lists, and mirrors those events into the local database. For each event ProcessEvents
 * reads the order's internal state. Unknown orders are fetched in full and inserted, and known
 * ones get a status change, with GetInsertStatus choosing the status text. The handled events are
 * collected and acknowledged in one call at the end of the pass. That call comes after a message
 * on "ifood_velsato_notify", a topic NotifyUserService listens to.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using FennoRia.Application.Service;
using FennoRia.Domain.Entities;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Services;

namespace FennoRia.UserInterface
{
    public class NotifyVelsaToService : BackgroundService
    {
        private readonly IIfoodService _service;
        private readonly IMerchantService _merchants;
        private readonly ILogger _logger;
        private readonly IZSConfiguration _config;
        /// <summary>
        /// Used only to publish; this service subscribes to no topic.
        /// </summary>
        private IMqttClient _mqttClient;

        public NotifyVelsaToService(ILogger logger, IMerchantService merchats, IIfoodAuthService auth, IZSConfiguration config)
        {
            _logger = logger;
            _service = new IfoodService(logger, auth);
            _merchants = merchats;
            _config = config;

            //Configure Mqtt
            var factory = new MqttClientFactory();
            _mqttClient = factory.CreateMqttClient();
            // Connection failures are only logged, and WarnVelsaTo tries again before each
            // publish.
            ConnectMqtt();
        }

        private void ConnectMqtt()
        {
            try
            {
                // The client id differs from the other services' ids because an MQTT broker drops
                // an older connection when a second one uses the same id.
                var options = new MqttClientOptionsBuilder()
                    .WithClientId("FennoRiaService_notifyzsrest")
                    .WithTcpServer(_config.ZSBroker.Host, _config.ZSBroker.Port)
                    .WithCredentials(_config.ZSBroker.User, _config.ZSBroker.Password)
                    .WithCleanSession(true)
                    .WithKeepAlivePeriod(TimeSpan.FromMinutes(60))
                    .Build();

                _mqttClient.ConnectAsync(options).Wait(); //Connect
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyVelsaTo.ConnectMqtt");
            }
        }

        private void WarnVelsaTo()
        {
            try
            {
                var message = new MqttApplicationMessageBuilder()
                    .WithTopic("ifood_velsato_notify")
                    .WithPayload("ifood_velsato_notify")
                    .WithMessageExpiryInterval(5000)
                    .WithRetainFlag(false)
                    .Build();

                if (!_mqttClient.IsConnected)
                {
                    _logger.LogWarning("MQTT Client [FennoRiaService_notifyzsrest] reconectando...");
                    ConnectMqtt();
                }

                // The publish task is not awaited, so the log line below does not confirm
                // delivery.
                _mqttClient.PublishAsync(message);
                _logger.LogInformation("Publicando mensagem [ifood_velsato_notify] no MQTT.");
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyVelsaTo.WarnVelsaTo");
            }
        }

        /// <summary>
        /// Returns true only when the details were fetched and OrderService.Inserted reported
        /// success. A failed fetch or any exception gives false, so the caller leaves the event
        /// unacknowledged. ForcedState carries the status from GetInsertStatus into the insert.
        /// </summary>
        private bool ProcessNewOrder(Persistense.Services.IOrderService orderService, string OrderId, string ForcedState = null)
        {
            try
            {
                _logger.LogInformation("Buscando detalhes do pedido {order}", OrderId);
                var ifoodOrder = _service.Orders(OrderId);
                if (!ifoodOrder.Success)
                {
                    _logger.LogWarning("Detalhes do pedido {order} não encontrado.", OrderId);
                    return false;
                }

                return orderService.Inserted(ifoodOrder.Result, ForcedState);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyVelsaTo.ProcessNewOrder");
                return false;
            }
        }

        /// <summary>
        /// For an order in any state other than IfoodBravaNor, three statuses get an "EXTERNAL_"
        /// prefix, e.g. "CONFIRMED" becomes "EXTERNAL_CONFIRMED". Any other status, or an
        /// IfoodBravaNor order, keeps the platform code unchanged.
        /// </summary>
        private string GetInsertStatus(string IfoodStatus, OrderInternalState InternalState)
        {
            if (InternalState != OrderInternalState.IfoodBravaNor)
            {
                switch (IfoodStatus)
                {
                    case "CONFIRMED":
                        return "EXTERNAL_CONFIRMED";
                    case "READ_TO_PICKUP":
                        return "EXTERNAL_READ_TO_PICKUP";
                    case "DISPATCHED":
                        return "EXTERNAL_DISPATCHED";
                    default:
                        return IfoodStatus;
                }
            }
            else
            {
                return IfoodStatus;
            }
        }

        public void ProcessEvents()
        {
            // Each pass builds its own context and OrderService, so tracked entities do not carry
            // over between passes.
            var dal = new VelsaToContext(_config);
            Persistense.Services.IOrderService orderService = new Persistense.Services.OrderService(_logger, dal);
            var events = _service.EventPolling(_merchants.GetMerchantIds());

            // A failed poll is handled like an empty one: nothing is published or acknowledged.
            if (!events.Success || events.Result.Count == 0)
            {
                _logger.LogInformation("Nenhum evento encontrado.");
                return;
            }

            _logger.LogInformation("{count} evento(s) encontrado(s).", events.Result.Count);
            // Holds acknowledgements only for events that were stored; the rest stay
            // unacknowledged.
            var evs = new List<EventAcknowledgment>();

            foreach (var item in events.Result)
            {
                _logger.LogTrace("Verificando status interno da ordem {0} evento {1}", item.orderId, item.fullCode);
                OrderInternalState state = orderService.GetOrderInternalState(item.orderId);
                _logger.LogTrace("Status interno: ", state);
                // The status is computed before the branch, so new and known orders share the same
                // mapping. Example: a CONFIRMED event for an order in state NotFound is inserted
                // as EXTERNAL_CONFIRMED, since NotFound is not IfoodBravaNor.
                String insertStatus = GetInsertStatus(item.fullCode, state);

                // Orders not yet stored get their full details fetched and inserted. Their
                // event is acknowledged only when the insert succeeds.
                if (state == OrderInternalState.NotFound)
                {
                    //Nâo processado
                    if (ProcessNewOrder(orderService, item.orderId, insertStatus))
                    {
                        evs.Add(new EventAcknowledgment(item.id));
                    }
                }
                else
                {
                    //Processar estados
                    orderService.ChangeOrdersStatus(item.orderId, insertStatus);
                    // Events for stored orders are acknowledged once the status change has been
                    // requested.
                    evs.Add(new EventAcknowledgment(item.id));
                }
            }

            //Avisa o PDV
            WarnVelsaTo();

            // An exception earlier in the pass, outside ProcessNewOrder and WarnVelsaTo, which
            // catch their own, reaches the catch in ExecuteAsync and skips this acknowledgement
            // for the whole batch.
            _service.EventAcknowledgment(evs);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Thread.Sleep(TimeSpan.FromSeconds(5));

            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogTrace("Polling de pedidos em execução");
                // Each pass runs on its own task with its own context and is awaited, so passes
                // do not overlap.
                try
                {
                    await Task.Run(() => ProcessEvents());
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "NotifyVelsaTo.ExecuteAsync");
                }
                // The 30 seconds run from the end of one pass to the start of the next.
                await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);
            }
        }
    }
}

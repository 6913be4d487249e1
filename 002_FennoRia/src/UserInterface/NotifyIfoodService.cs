/*
 * Sends order status changes recorded in the local database to the ordering platform through
 * IfoodService, and marks each accepted one as done. Notify runs once a minute from ExecuteAsync
 * and also whenever a message arrives on the MQTT topic "ifood_notify", so a triggered pass can
 * run alongside a timed one. Each pass reads the orders to notify, calls the platform method
 * picked by status, and saves only if at least one call succeeded. After saving it publishes on
 * "ifood_notify", the same topic this client subscribes to.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using FennoRia.Application.Service;
using FennoRia.Application.Utils;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Services;

namespace FennoRia.UserInterface
{
    public class NotifyIfoodService : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly IfoodService _ifoodService;
        private readonly IZSConfiguration _config;
        private IMqttClient _mqttClient;

        public NotifyIfoodService(ILogger logger, IIfoodAuthService auth, IZSConfiguration config)
        {
            _logger = logger;
            _config = config;
            _ifoodService = new IfoodService(logger, auth);

            // The client connects at the start, once its handlers are set, so the subscription
            // below takes effect before the first message.
            var factory = new MqttClientFactory();
            _mqttClient = factory.CreateMqttClient();

            // Subscribe Topics
            _mqttClient.ConnectedAsync += e => _mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic("ifood_notify").Build());

            // Message received
            _mqttClient.ApplicationMessageReceivedAsync += e =>
            {
                _logger.LogInformation("Recebendo mensagem do MQTT - Notificar pedidos ao Ifood ");
                // The payload is not read; any message on the topic starts a full pass, and the
                // handler returns only when that pass has finished.
                Notify();
                return Task.CompletedTask;
            };
            // Connecting from the constructor blocks until the attempt ends. Because subscribing
            // is done in ConnectedAsync, a later reconnect from WarnVelsaTo subscribes again.
            ConnectMqtt();
        }

        private void ConnectMqtt()
        {
            try
            {
                // Each service in this process uses its own client id, because an MQTT broker
                // drops the older connection when a second one arrives with the same id.
                var options = new MqttClientOptionsBuilder()
                    .WithClientId("FennoRiaService_notifyifood")
                    .WithTcpServer(_config.ZSBroker.Host, _config.ZSBroker.Port)
                    .WithCredentials(_config.ZSBroker.User, _config.ZSBroker.Password)
                    .WithKeepAlivePeriod(TimeSpan.FromMinutes(60))
                    .Build();

                // Wait blocks the thread. A connection error surfaces as an AggregateException and
                // is only logged below, which leaves the client disconnected.
                _mqttClient.ConnectAsync(options).Wait(); //Connect
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyIfood.ConnectMqtt");
            }
        }

        private void WarnVelsaTo()
        {
            try
            {
                var message = new MqttApplicationMessageBuilder()
                    .WithTopic("ifood_notify")
                    .WithPayload("ifood_notify")
                    .WithMessageExpiryInterval(5000)
                    .WithRetainFlag(false)
                    .Build();

                if (!_mqttClient.IsConnected)
                {
                    _logger.LogWarning("MQTT Client [FennoRiaService_notifyifood] reconectando...");
                    ConnectMqtt();
                }

#pragma warning disable 4014
                _mqttClient.PublishAsync(message);
                _logger.LogInformation("Publicando mensagem [ifood_notify] no MQTT.");
#pragma warning restore 4014
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyIfood.WarnVelsaTo");
            }
        }

        private void Notify()
        {
            try
            {
                var dal = new VelsaToContext(_config);
                Persistense.Services.IOrderService orderService = new Persistense.Services.OrderService(_logger, dal);
                var toNotify = orderService.GetOrdersToNotify();
                _logger.LogInformation("Buscando ordens p/ notificar ao Ifood. Total: {count}", toNotify.Count);

                // updated gates SaveChanges and the publish, so both happen at most once per pass
                // and only when an order was accepted.
                var updated = false;
                foreach (var item in toNotify)
                {
                    GenericSimpleResult result = null;

                    // Statuses must match exactly. CANCELLED, CONCLUDED and unknown values only
                    // log and leave result null, so the order is not marked and may be returned
                    // again by GetOrdersToNotify.
                    switch (item.Status)
                    {
                        case "CONFIRMED":
                            result = _ifoodService.OrdersConfirmation(item.Reference);
                            break;
                        case "DISPATCHED":
                            result = _ifoodService.OrdersDispatch(item.Reference);
                            break;
                        case "READ_TO_PICKUP":
                            result = _ifoodService.OrdersReadyToPickup(item.Reference);
                            break;
                        case "PREPARATION_STARTED":
                            result = _ifoodService.OrdersStartPreparation(item.Reference);
                            break;
                        case "CANCELLATION_REQUESTED":
                            result = _ifoodService.CancellationRequested(item.Reference, item.CancelCode, item.CancelObs);
                            break;
                        case "CANCELLATION_REQUEST_FAILED":
                            result = _ifoodService.CancellationDenied(item.Reference);
                            break;
                        case "CANCELLED":
                            _logger.LogTrace("Order:Cancelled - Alterado na base de dados");
                            break;
                        case "CONCLUDED":
                            _logger.LogTrace("Order:Concluded - Alterado na base de dados");
                            break;
                        default:
                            _logger.LogWarning($"Pedido {item.Reference} de status {item.Status} não tratado.");
                            break;
                    }

                    // Only a successful call sets StatusConcluded to "S" and queues the entity for
                    // update; a failed call leaves the order as it was for a later pass.
                    if (result != null && result.Success)
                    {
                        item.StatusConcluded = "S";
                        updated = true;
                        dal.Update(item);
                    }
                }

                if (updated)
                {
                    dal.SaveChanges();
                    // The publish follows the save, so a listener that reads the database when the
                    // message arrives already sees the new values.
                    WarnVelsaTo();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the pass, and changes not yet saved are dropped with the
                // context.
                _logger.LogCritical(ex, "NotifyIfood.Notify");
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Thread.Sleep(TimeSpan.FromSeconds(5));

            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogTrace("Status a notificar ao Ifood em execução...");
                Notify();
                // The wait follows each pass, so passes start 60 seconds plus the pass's own
                // duration apart. Cancelling the token throws out of the delay and ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(60), stoppingToken);
            }
        }
    }
}

/*
 * Keeps a flag saying whether any order is waiting for the user and, while the flag is set, plays
 * the configured sound about every 3 seconds. Refresh reloads the flag from the database through
 * OrderService once 60 seconds have passed since the last check, or at once when an MQTT message
 * forces it. The 3-second loop and the message handler both call Refresh and share
 * _isPlayingRingstone and _lastExecution.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using System.Media;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Services;

namespace FennoRia.UserInterface
{
    /// <summary>
    /// Rings the configured sound while orders wait for the user. The check runs every 60 seconds,
    /// or at once when a message arrives on "ifood_notify" or "ifood_velsato_notify".
    /// </summary>
    public class NotifyUserService : BackgroundService, INotifyUserService
    {
        /// <summary>
        /// Seconds between unforced checks. _lastExecution starts this far in the past, so the
        /// first loop pass checks at once.
        /// </summary>
        private const int PollingDuration = 60;

        private readonly ILogger _logger;
        private readonly IOrderService _orderService;
        private readonly IZSConfiguration _config;
        /// <summary>
        /// Holds the last result of HasOrdersToNotifyUser, not whether a sound is playing right
        /// now.
        /// </summary>
        private bool _isPlayingRingstone;
        private IMqttClient _mqttClient;
        private DateTime _lastExecution = DateTime.Now.AddSeconds(-PollingDuration);

        public NotifyUserService(ILogger logger, IZSConfiguration config)
        {
            _isPlayingRingstone = false;
            _logger = logger;
            // One context is built here and kept for the life of the service, so every check
            // reuses it.
            _orderService = new OrderService(_logger, new VelsaToContext(config));
            _config = config;

            ConfigureMQTT();
        }

        private void ConfigureMQTT()
        {
            var factory = new MqttClientFactory();
            _mqttClient = factory.CreateMqttClient();

            // Subscribe Topics
            _mqttClient.ConnectedAsync += async e =>
            {
                // Subscribing on each connect matters with the clean session requested below,
                // because the broker then keeps no subscriptions from a previous session.
                await _mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic("ifood_notify").Build());
                await _mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic("ifood_velsato_notify").Build());
            };

            try
            {
                var options = new MqttClientOptionsBuilder()
                    .WithClientId("FennoRiaService_notifyuser")
                    .WithTcpServer(_config.ZSBroker.Host, _config.ZSBroker.Port)
                    .WithCredentials(_config.ZSBroker.User, _config.ZSBroker.Password)
                    .WithCleanSession(true)
                    .Build();

                // Message received
                _mqttClient.ApplicationMessageReceivedAsync += e =>
                {
                    _logger.LogInformation("Recebendo mensagem do MQTT - Verificar alarme.");
                    // The payload is not read; a message on either topic forces a check.
                    Refresh(true);
                    return Task.CompletedTask;
                };

                _mqttClient.ConnectAsync(options).Wait();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyUser.ConfigureMQTT");
            }
        }

        private void PlayRingstone()
        {
            // SoundPlayer.Play returns while the sound plays on another thread. The loop's
            // 3-second delay therefore sets the repeat rate, not the length of the sound.
            // The player is Windows only; elsewhere the alert is only logged.
            if (!OperatingSystem.IsWindows())
            {
                _logger.LogWarning("Pedidos a aguardar: {file}", _config.RingstoneFile);
                return;
            }
            var player = new SoundPlayer(_config.RingstoneFile);
            player.Play();
        }

        public void Refresh(bool force)
        {
            // Example: 59 seconds after the last check an unforced call does nothing, and at 60
            // seconds it checks. force skips the timer.
            if (((DateTime.Now - _lastExecution).TotalSeconds >= PollingDuration) || force)
            {
                _isPlayingRingstone = _orderService.HasOrdersToNotifyUser();
                // The timestamp moves only when a check runs, so a forced check also pushes back
                // the next timed one by a full interval.
                _lastExecution = DateTime.Now;
                _logger.LogTrace("Verificando alarme...");
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Thread.Sleep(TimeSpan.FromSeconds(5));

            while (!stoppingToken.IsCancellationRequested)
            {
                Refresh(false);

                if (_isPlayingRingstone)
                {
                    await Task.Run(() => PlayRingstone());
                }

                await Task.Delay(TimeSpan.FromSeconds(3), stoppingToken);
            }
        }
    }
}

/*
 * Copies each merchant's store status from the ordering platform into its Lojaifood row every 30
 * seconds, and carries out interruption requests stored in that row. Update walks the merchant ids
 * and reads the platform state. It fills the row through UpdateStore, runs HandleNewInterruption
 * when NewInterruption holds text, and saves before moving to the next merchant. Once the loop
 * ends without an exception, it publishes on "ifood_velsato_store_notify".
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using Newtonsoft.Json;
using FennoRia.Application.Service;
using FennoRia.Domain.Entities;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Models;
using FennoRia.Persistense.Services;

namespace FennoRia.UserInterface
{
    public class NotifyVelsaToStoreService : BackgroundService
    {
        private readonly IIfoodService _service;
        private readonly IMerchantService _merchants;
        private readonly ILogger _logger;
        private readonly IZSConfiguration _config;
        /// <summary>
        /// Used only to publish. Connection failures are logged, and a reconnect is tried before
        /// each publish.
        /// </summary>
        private IMqttClient _mqttClient;

        public NotifyVelsaToStoreService(ILogger logger, IMerchantService merchats, IIfoodAuthService auth, IZSConfiguration config)
        {
            _logger = logger;
            _service = new IfoodService(logger, auth);
            _merchants = merchats;
            _config = config;

            //Configure Mqtt
            var factory = new MqttClientFactory();
            _mqttClient = factory.CreateMqttClient();
            ConnectMqtt();
        }

        private void ConnectMqtt()
        {
            try
            {
                var options = new MqttClientOptionsBuilder()
                    .WithClientId("FennoRiaService_notifyzsrest_stores")
                    .WithTcpServer(_config.ZSBroker.Host, _config.ZSBroker.Port)
                    .WithCredentials(_config.ZSBroker.User, _config.ZSBroker.Password)
                    .WithCleanSession(true)
                    .WithKeepAlivePeriod(TimeSpan.FromMinutes(60))
                    .Build();

                _mqttClient.ConnectAsync(options).Wait(); //Connect
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyVelsaToStoreService.ConnectMqtt");
            }
        }

        private void WarnVelsaTo()
        {
            try
            {
                var message = new MqttApplicationMessageBuilder()
                    .WithTopic("ifood_velsato_store_notify")
                    .WithPayload("ifood_velsato_store_notify")
                    .WithMessageExpiryInterval(5000)
                    .WithRetainFlag(false)
                    .Build();

                if (!_mqttClient.IsConnected)
                {
                    _logger.LogWarning("MQTT Client [FennoRiaService_notifyzsrest_stores] reconectando...");
                    ConnectMqtt();
                }

                _mqttClient.PublishAsync(message);
                _logger.LogInformation("Publicando mensagem [ifood_velsato_store_notify] no MQTT.");
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyVelsaToStoreService.WarnVelsaTo");
            }
        }

        /// <summary>
        /// Rebuilds the row's validation text on each call. The text is cleared, then filled from
        /// the top-level message, then replaced by the most severe validation that carries a
        /// message.
        /// </summary>
        private void UpdateStore(Lojaifood lojaIfood, MerchantStatus status)
        {
            _logger.LogTrace("NotifyVelsaToStoreService.UpdateStore");
            // Reopenable changes only when the platform sends it, so an absent value keeps the
            // previous 1 or 0.
            if (status.reopenable != null)
            {
                lojaIfood.Reopenable = status.reopenable.reopenable ? 1 : 0;
            }

            lojaIfood.ValidateState = status.state;
            lojaIfood.LastUpdate = DateTime.Now;
            // Clearing first means a status with no message leaves the three text fields null
            // instead of stale.
            lojaIfood.ValidateTitle = null;
            lojaIfood.ValidateSubtitle = null;
            lojaIfood.ValidateDescription = null;

            if (status.message != null)
            {
                lojaIfood.ValidateTitle = status.message.title;
                lojaIfood.ValidateSubtitle = status.message.subtitle;
                lojaIfood.ValidateDescription = status.message.description;
            }

            if (status.validations != null && status.validations.Count > 0)
            {
                // Severity order is ERROR, then CLOSED, then WARNING, and the first entry of the
                // most severe state present is taken. Example: validations WARNING and CLOSED give
                // the CLOSED one.
                var validationMessage = status.validations.Where(e => e.state == "ERROR").FirstOrDefault();
                if (validationMessage == null)
                {
                    validationMessage = status.validations.Where(e => e.state == "CLOSED").FirstOrDefault();
                }

                if (validationMessage == null)
                {
                    validationMessage = status.validations.Where(e => e.state == "WARNING").FirstOrDefault();
                }

                // If the chosen validation has no message, the top-level text stays. A less severe
                // validation with text is not tried instead.
                if (validationMessage != null && validationMessage.message != null)
                {
                    lojaIfood.ValidateTitle = validationMessage.message.title;
                    lojaIfood.ValidateSubtitle = validationMessage.message.subtitle;
                    lojaIfood.ValidateDescription = validationMessage.message.description;
                }
            }
        }

        private void HandleNewInterruption(string merchant, Lojaifood lojaIfood)
        {
            _logger.LogTrace("NotifyVelsaToStoreService.HandleNewInterruption");
            // Malformed JSON throws into Update's catch and ends the pass before this row is
            // saved, so the request stays for the next pass.
            var interruptionData = JsonConvert.DeserializeObject<InterruptionData>(lojaIfood.NewInterruption);
            // Any action other than "INSERT" is handled as removing the interruption with
            // interruptionData.id.
            if (interruptionData.action == "INSERT")
            {
                _logger.LogTrace("adicionando interrupção");
                var result = _service.AddInterruption(merchant, interruptionData);
                if (result.Success)
                {
                    // The request is cleared only on success, so a failed call repeats on the next
                    // pass with the same JSON.
                    lojaIfood.NewInterruption = null;
                }
            }
            else //REMOVE
            {
                _logger.LogTrace("removendo interrupção");
                var result = _service.RemoveInterruption(merchant, interruptionData.id);
                if (result.Success)
                {
                    lojaIfood.NewInterruption = null;
                }
            }

            //Pega a lista de interrupções atualizada para salvar no PDV
            var query = _service.InterruptionList(merchant);
            // The list is refreshed whether or not the add or remove worked. It is stored as JSON
            // only when the query succeeds; otherwise the previous list stays.
            if (query.Success)
            {
                lojaIfood.Interruptions = JsonConvert.SerializeObject(query.Result);
            }
        }

        private void Update()
        {
            // One context serves the whole pass, and each row is saved on its own, so an exception
            // mid-pass keeps the merchants already saved.
            var dal = new VelsaToContext(_config);
            try
            {
                var merchants = _merchants.GetMerchantIds();
                foreach (var merchant in merchants)
                {
                    var query = _service.MerchantState(merchant);
                    // A merchant without a readable state is skipped, and its row keeps its old
                    // values.
                    if (!query.Success || query.Result == null)
                    {
                        _logger.LogWarning("Loja {0} sem status disponivel", merchant);
                        continue; // loop foreach
                    }

                    var loja = dal.Lojaifoods.AsQueryable().Where(e => e.MerchantId == merchant).FirstOrDefault();
                    if (loja == null) //Loja não está na tabela do ifood
                    {
                        _logger.LogWarning("Loja {0} não encontrada na base de dados", merchant);
                        continue; // loop foreach
                    }

                    //Atualiza a tabela do pdv com o status da loja no Ifood
                    UpdateStore(loja, query.Result);

                    if (!string.IsNullOrEmpty(loja.NewInterruption))
                    {
                        HandleNewInterruption(merchant, loja);
                    }

                    // Update marks the row modified and SaveChanges writes it, including a
                    // NewInterruption cleared by HandleNewInterruption.
                    dal.Update(loja);
                    dal.SaveChanges();
                }

                //Avisa o PDV
                WarnVelsaTo();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "NotifyVelsaToStoreService.Update");
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The first pass waits 10 seconds, longer than the 5-second start delay of the other
            // services.
            Thread.Sleep(TimeSpan.FromSeconds(10));

            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogTrace("Atualizando status das lojas no Ifood...");
                Update();
                // 30 seconds run from the end of one pass to the start of the next. Cancelling the
                // token ends the loop through the delay.
                await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);
            }
        }
    }
}

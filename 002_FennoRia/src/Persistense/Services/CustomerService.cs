/*
 * Keeps a local customer record in step with the customer of each incoming order. Inserted looks
 * for a ClientesOpcoes row whose option is "IFOOD" and whose value is the order's customer id.
 * When one is found, its Codigo drives Update; otherwise Add creates a Cliente row and that link
 * row together. New codes come from GenerateNewId, which reads the store number from VERSAO and
 * takes the next free code inside that store's block of 100000. The private methods log and
 * rethrow errors, and Inserted turns any error into a false result.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FennoRia.Domain.Entities;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Models;

namespace FennoRia.Persistense.Services
{
    public class CustomerService
    {
        /// <summary>
        /// Received from the caller. OrderService passes its own context here, so customer rows and
        /// order rows share one change tracker and are written by the same SaveChanges calls.
        /// </summary>
        private readonly VelsaToContext _context;
        private readonly ILogger _logger;

        public CustomerService(ILogger logger, VelsaToContext context)
        {
            _context = context;
            _logger = logger;
        }

        /// <summary>
        /// Returns true with the local Codigo when a link row holds this external id; with no
        /// match, code is 0. If several rows hold the same id, FirstOrDefault picks one of them.
        /// </summary>
        private bool IsIntegrated(string customerId, out int code)
        {
            var clientOpcoes = _context.ClientesOpcoes.AsQueryable()
                .Where(model => model.Opcao == "IFOOD" && model.Valor == customerId)
                .FirstOrDefault();

            code = clientOpcoes != null ? clientOpcoes.Codigo : 0;

            return clientOpcoes != null;
        }

        /// <summary>
        /// The code is found inside the store's block. With MAX(LOJA) = 3 the block is
        /// 300000..399999. An empty block gives ISNULL(NULL, 300000) + 1 = 300001, and a highest
        /// code of 300041 gives 300042. tablename is concatenated into the SQL text, so it must
        /// name a table that has a codigo column.
        /// </summary>
        private int GenerateNewId(string tablename)
        {
            string query = @"  DECLARE @loja INT  
               SELECT @loja = MAX(LOJA) FROM VERSAO;  
               SELECT ISNULL(MAX(codigo), @loja * 100000) + 1 AS codigo FROM  " + tablename + @"
               WHERE (codigo >= @loja * 100000) AND (codigo <= @loja * 100000 + 99999)";

            try
            {
                var connection = _context.Database.GetDbConnection();
                // The connection is opened only when it is closed, and it is closed after the read
                // whenever it is open.
                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }

                var command = connection.CreateCommand();
                command.CommandText = query;
                var objResult = command.ExecuteScalar();

                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }

                // The scalar is converted through its text form. A parse error falls into the
                // catch, which logs it and rethrows.
                return int.Parse(objResult.ToString());
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, $"CustomerService.GenerateNewId", tablename);

                throw;
            }
        }

        /// <summary>
        /// The code is reserved before the try, so a failure in GenerateNewId propagates from there
        /// without this method's log entry. Address columns stay null when the order has no
        /// delivery address. Both phone columns get the same number, and the country is fixed to
        /// "BR".
        /// </summary>
        private void Add(Customer customer, deliveryAddress address)
        {
            var code = GenerateNewId("clientes");

            try
            {
                _context.Add(new Models.Cliente()
                {
                    Id = 0,
                    Codigo = code,
                    Nome = customer.name,
                    Morada = address != null ? address.InternalAddressFormatted() : null,
                    Localidade = address != null ? address.CityStateFormatted() : null,
                    Codpostal = address != null ? address.PostalCodePart1() : null,
                    Codpostal1 = address != null ? address.PostalCodePart2() : null,
                    Datacriacao = DateTime.Now,
                    Telefone = customer.phone.number,
                    Telemovel = customer.phone.number,
                    Contribuinte = customer.documentNumber,
                    Bloqueado = 0,
                    Opcaopagamento = 0,
                    Pais = "BR"
                });

                // The link row reuses the new Codigo and stores the external customer id.
                // IsIntegrated matches on this row for the next order from the same customer. Both
                // rows are written by the one SaveChanges below.
                _context.Add(new ClientesOpcoes()
                {
                    Codigo = code,
                    Opcao = "IFOOD",
                    Valor = customer.id
                });

                _context.SaveChanges();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, $"CustomerService.Add");

                throw;
            }
        }

        /// <summary>
        /// Matches an existing address by customer code and exact formatted address text, and
        /// returns its Codigo without adding anything. Otherwise a new row is only tracked here:
        /// Update's later SaveChanges writes it. The returned code becomes the order's address
        /// code.
        /// </summary>
        private int GetAddressInserted(Customer customer, delivery delivery, int customerCode)
        {
            try
            {
                var record = _context.ClientesMoradas.AsQueryable()
                    .Where(model => model.Cliente == customerCode && model.Morada == delivery.deliveryAddress.InternalAddressFormatted())
                    .FirstOrDefault();

                if (record != null)
                {
                    return record.Codigo;
                }

                record = new ClientesMorada();
                record.Codigo = GenerateNewId("clientes_moradas");
                record.Cliente = customerCode;
                record.Codpostal4 = delivery.deliveryAddress.PostalCodePart1();
                record.Codpostal3 = delivery.deliveryAddress.PostalCodePart2();
                record.NomeContacto = customer.name;
                record.Morada = delivery.deliveryAddress.InternalAddressFormatted();
                record.Telefone = customer.phone.number;

                _context.Add(record);

                _logger.LogInformation("Inserida nova morada p/ cliente {0}. Cód. {1}", customer.name, record.Codigo);

                return record.Codigo;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "CustomerService.GetAddressInserted");

                throw;
            }
        }

        /// <summary>
        /// addressCode stays 0 unless an address row is looked up or created. The name is always
        /// overwritten. Phone, mobile and tax number are copied from the order only into empty
        /// columns, so stored values win.
        /// </summary>
        private void Update(Customer customer, delivery delivery, int customerCode, out int addressCode)
        {
            try
            {
                addressCode = 0;

                var cliente = _context.Clientes.AsQueryable()
                    .Where(model => model.Codigo == customerCode)
                    .FirstOrDefault();

                cliente.Nome = customer.name;
                if (string.IsNullOrEmpty(cliente.Telemovel))
                {
                    cliente.Telemovel = customer.phone.number;
                }

                if (string.IsNullOrEmpty(cliente.Telefone))
                {
                    cliente.Telefone = customer.phone.number;
                }

                if (string.IsNullOrEmpty(cliente.Contribuinte))
                {
                    cliente.Contribuinte = customer.documentNumber;
                }

                _logger.LogInformation("Alterando cliente {0}", customer.name);
                _context.Entry(cliente).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                // Compares against the customer's main address column. When the delivery address
                // equals it, or there is no delivery, no address row is looked up and addressCode
                // stays 0.
                if (delivery != null
                    && cliente.Morada != delivery.deliveryAddress.InternalAddressFormatted())
                {
                    addressCode = GetAddressInserted(customer, delivery, customerCode);
                }
                else
                {
                    _logger.LogInformation("Sem morada para alterar/Ou morada já existente.");
                }

                // This check runs after the empty columns were filled from the order. A warning
                // therefore means that neither the stored record nor the order had a tax number or
                // phone.
                if (string.IsNullOrEmpty(cliente.Contribuinte)
                    && string.IsNullOrEmpty(cliente.Telefone)
                    && string.IsNullOrEmpty(cliente.Telemovel))
                {
                    _logger.LogWarning("Cliente {0} sem contribuinte ou telefone.", customer.name);
                }

                _context.SaveChanges();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "CustomerService.Update");

                throw;
            }
        }

        /// <summary>
        /// Never throws: any exception is logged and gives false. addressCode stays 0 for a new
        /// customer and for an update that picks no address row.
        /// </summary>
        public bool Inserted(Order order, out int addressCode)
        {
            addressCode = 0;

            try
            {
                int code = 0;

                if (IsIntegrated(order.customer.id, out code))
                {
                    _logger.LogTrace("Alterando cliente já existente. Código: {0}", code);
                    Update(order.customer, order.delivery, code, out addressCode);
                }
                else
                {
                    _logger.LogTrace("Adicionando novo cliente...");
                    // Takeout and indoor orders have no delivery, so Add receives a null address
                    // and leaves the address columns empty.
                    Add(order.customer, order.delivery?.deliveryAddress);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "CustomerService.Inserted");

                return false;
            }
        }
    }
}

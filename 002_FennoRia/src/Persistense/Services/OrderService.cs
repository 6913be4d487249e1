/*
 * Turns an incoming order into one stored IfoodModel row plus item rows, and answers status
 * queries on those rows. Inserted fills the model in a fixed order: header, observations, customer
 * (through a CustomerService over the same context), delivery address, then money values. The
 * money step also writes per-item discounts into the order's own items, which InsertItems then
 * reads. The order row is saved first and the items in a second SaveChanges. The remaining public
 * methods find an order by id, change its status, and find recent orders that need the user's
 * attention.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using FennoRia.Domain.Entities;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Models;
using System.Text.Json;

namespace FennoRia.Persistense.Services
{
    public class OrderService : IOrderService
    {
        private readonly VelsaToContext _context;
        private readonly CustomerService _customerService;
        private readonly ILogger _logger;
        public OrderService(ILogger logger, VelsaToContext context)
        {
            _context = context;
            _customerService = new CustomerService(logger, context);
            _logger = logger;
        }

        public bool Exists(string OrderId)
        {
            // Find looks up by primary key, checking tracked entities before querying the
            // database.
            return _context.Ifoods.Find(OrderId) != null;
        }

        /// <summary>
        /// NotFound: no stored order, and also any error. OnlyIfood: stored, but no Entregas row
        /// points to it. IfoodBravaNor: an Entregas row exists.
        /// </summary>
        public OrderInternalState GetOrderInternalState(string OrderId)
        {
            try
            {
                if (!Exists(OrderId))
                {
                    return OrderInternalState.NotFound;
                }

                var orderEntrega = _context.Entregas
                    .Where(e => e.Ifood == OrderId)
                    .FirstOrDefault();

                if (orderEntrega == null)
                {
                    return OrderInternalState.OnlyIfood;
                }

                return OrderInternalState.IfoodBravaNor;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "OrderService.GetOrderInternalState");
                return OrderInternalState.NotFound;
            }
        }

        /// <summary>
        /// Order of checks: no methods gives 7, more than one method gives 9, and a single "ONLINE"
        /// method gives 32 whatever its method name. Only a single offline method is mapped by
        /// name, for example "CASH" gives 1. Both voucher kinds give 27, and unknown names give 7.
        /// </summary>
        private int GetZSPaymentCode(payment payments)
        {
            if (payments.methods.Count == 0)
            {
                return 7;
            }

            if (payments.methods.Count > 1)
            {
                return 9;
            }

            if (payments.methods[0].type == "ONLINE")
            {
                return 32;
            }

            switch (payments.methods[0].method)
            {
                case "CREDIT": return 4;
                case "DEBIT": return 3;
                case "CASH": return 1;
                case "MEAL_VOUCHER": return 27;
                case "FOOD_VOUCHER": return 27;
                default: return 7;
            }
        }

        /// <summary>
        /// Rounds to two decimals, half away from zero. For example, 3.125 becomes 312.5 + 0.5 =
        /// 313, then 3.13, and -3.125 becomes -3.13. The work is done in double, so inputs not
        /// exact in binary can land either side of the half.
        /// </summary>
        private double RoundDec(double value)
        {
            double cropFactor = Math.Pow(10, 2);
            if (value >= 0)
            {
                return Math.Truncate(value * cropFactor + 0.5) / cropFactor;
            }
            else
            {
                return Math.Truncate(value * cropFactor - 0.5) / cropFactor;
            }
        }

        /// <summary>
        /// Spreads the merchant discount over the items in proportion to line value. With a
        /// discount of 10 and an orderAmount of 50, DiscountPCT is 20. An item with quantity 2 and
        /// unitPrice 15 gets 30 / 100 * 20 = 6.00, and the last item takes what is left, 4. Items
        /// priced 0 spread their share over their options instead.
        /// </summary>
        private void CalculateItemsDiscounts(Order order, decimal DiscountTotal)
        {
            if (DiscountTotal == 0)
            {
                return;
            }

            decimal DiscountRest = DiscountTotal;
            decimal DiscountPCT = (DiscountTotal * 100) / order.total.orderAmount;

            for (var i = 0; i < order.items.Count; i++)
            {
                var item = order.items[i];
                if (item.price > 0)
                {
                    // The last element takes the running remainder, so rounding on earlier
                    // elements does not change the total that is spread.
                    if (i == order.items.Count - 1)
                    {
                        item.discount = DiscountRest;
                    }
                    else
                    {
                        item.discount = (decimal)RoundDec((double)item.quantity * (double)item.unitPrice / 100 * (double)DiscountPCT);
                    }
                    DiscountRest -= item.discount;
                }
                else if (item.options != null)
                {
                    for (int y = 0; y < item.options.Count; y++)
                    {
                        var optioni = item.options[y];
                        // For a zero-priced last item, only its last option takes the remainder.
                        // Earlier options use the rounded percentage.
                        if (i == order.items.Count - 1 && y == item.options.Count - 1)
                        {
                            optioni.discount = DiscountRest;
                        }
                        else
                        {
                            optioni.discount = (decimal)RoundDec((double)optioni.quantity * (double)optioni.price / 100 * (double)DiscountPCT);
                        }
                        DiscountRest -= optioni.discount;
                    }
                }
            }
        }

        /// <summary>
        /// Sub-item ids restart at 1 for each parent, and IdMaster links them to the parent item's
        /// index. Rows are only tracked here; InsertItems saves them.
        /// </summary>
        private void InsertSubItems(string OrderId, int parent_id, List<subItem> items)
        {
            int index = 1;

            foreach (var item in items)
            {
                _context.Add(
                    new IfoodItem()
                    {
                        Id = index,
                        IdMaster = parent_id,
                        Name = item.name,
                        Price = item.price,
                        Quantity = (int)item.quantity,
                        OrderId = OrderId,
                        TotalPrice = item.totalPrice,
                        Obs = item.observations,
                        Addition = item.addition,
                        Discount = item.discount,
                        ExternalCode = item.externalCode
                    });

                index++;
            }
        }

        /// <summary>
        /// Each row's id is the order's own item index. Options become child rows through
        /// InsertSubItems, and one SaveChanges writes them all. Quantity is cast to int, so any
        /// fraction is dropped.
        /// </summary>
        private void InsertItems(string OrderId, List<item> items)
        {
            foreach (var item in items)
            {
                _context.Add(
                    new IfoodItem()
                    {
                        Id = item.index,
                        Name = item.name,
                        Price = item.unitPrice,
                        Quantity = (int)item.quantity,
                        OrderId = OrderId,
                        TotalPrice = item.totalPrice,
                        Obs = item.observations,
                        Addition = item.addition,
                        Discount = item.discount,
                        ExternalCode = item.externalCode
                    });

                if (item.options != null)
                {
                    InsertSubItems(OrderId, item.index, item.options);
                }
            }

            _context.SaveChanges();
        }

        /// <summary>
        /// Adds up only the MERCHANT-sponsored parts of benefits that do not target the delivery
        /// fee. A benefit of 10 split 6 IFOOD and 4 MERCHANT adds 4. The sum becomes Voucher and is
        /// spread over the items.
        /// </summary>
        private decimal GetTotalDiscountToApply(Order order)
        {
            decimal discounts = 0;
            foreach (var benefit in order.benefits)
            {
                if (benefit.target == "DELIVERY_FEE")
                {
                    continue;
                }

                foreach (var sponsor in benefit.sponsorshipValues)
                {
                    if (sponsor.name == "MERCHANT")
                    {
                        discounts += sponsor.value;
                    }
                }
            }

            return discounts;

        }

        /// <summary>
        /// Subtracts the full value of each delivery-fee benefit, whoever sponsors it. A fee of 8
        /// with a benefit of 8 gives 0.
        /// </summary>
        private decimal GetTotalDeliveryFee(Order order)
        {
            var fee = order.total.deliveryFee;

            foreach (var benefit in order.benefits)
            {
                if (benefit.target == "DELIVERY_FEE")
                {
                    fee -= benefit.value;
                }
            }

            return fee;
        }

        /// <summary>
        /// Sums discounts by sponsor for the printed note. Any sponsor name other than "IFOOD"
        /// counts as the merchant's. Unlike GetTotalDiscountToApply, delivery-fee benefits are
        /// included here.
        /// </summary>
        private string GetPrintObs(Order order)
        {
            var result = "Pedido Ifood: " + order.displayId;

            decimal IfoodDiscounts = 0;
            decimal MerchantDiscounts = 0;

            foreach (var benefit in order.benefits)
            {
                foreach (var sponsor in benefit.sponsorshipValues)
                {
                    if (sponsor.name == "IFOOD")
                    {
                        IfoodDiscounts += sponsor.value;
                    }
                    else
                    {
                        MerchantDiscounts += sponsor.value;
                    }
                }
            }

            if (IfoodDiscounts > 0)
            {
                // Amounts are formatted with decimal.ToString, which follows the current culture.
                result += "\n\rDescontos Ifood: R$ " + IfoodDiscounts.ToString();
            }

            if (MerchantDiscounts > 0)
            {
                result += "\n\rDescontos " + order.merchant.name + ": R$ " + MerchantDiscounts.ToString();
            }

            return result;
        }

        private void SetDeliveryAddress(ref IfoodModel model, Order order)
        {
            if (order.delivery == null)
            {
                return;
            }

            model.DeliveryAddressFormat = order.delivery.deliveryAddress.InternalAddressFormatted();
            model.DeliveryCity = order.delivery.deliveryAddress.city;
            model.DeliveryCountry = order.delivery.deliveryAddress.country;
            model.DeliveryNeighborhood = order.delivery.deliveryAddress.neighborhood;
            model.DeliveryPostalCode = order.delivery.deliveryAddress.postalCode;
            model.DeliveryState = order.delivery.deliveryAddress.state;
            model.DeliveryStreetName = order.delivery.deliveryAddress.streetName;
            model.DeliveryStreetNumber = order.delivery.deliveryAddress.streetNumber;

            // Only latitude is checked for emptiness. The coordinates are read with a decimal point,
            // whatever the current culture. A failure is only logged, may leave latitude set without longitude, and
            // does not stop the order.
            if (!string.IsNullOrEmpty(order.delivery.deliveryAddress.coordinates.latitude))
            {
                try
                {
                    model.DeliveryLatitude = Convert.ToDecimal(order.delivery.deliveryAddress.coordinates.latitude, CultureInfo.InvariantCulture);
                    model.DeliveryLongitude = Convert.ToDecimal(order.delivery.deliveryAddress.coordinates.longitude, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    _logger.LogWarning("Não foi possível converter as cordenadas.");
                }
            }
        }

        private void SetObservations(ref IfoodModel model, Order order)
        {
            if (order.indoor != null)
            {
                // Indoor orders start the kitchen note with the table, followed by any
                // observations.
                model.KitchenObs = "Entregar na Mesa: " + order.indoor.table + "\n" +
                (string.IsNullOrEmpty(order.indoor.observations) ? string.Empty : order.indoor.observations);
            }

            // Takeout text is appended after a newline, so a takeout-only note begins with a
            // newline. The date is parsed in the current culture.
            if (order.takeout != null)
            {
                model.TakeOutDate = DateTime.Parse(order.takeout.takeoutDateTime);
                model.KitchenObs = model.KitchenObs + "\n" + (string.IsNullOrEmpty(order.takeout.observations) ? string.Empty : order.takeout.observations);
            }

            model.PrintObs = GetPrintObs(order);
        }

        /// <summary>
        /// Voucher is set before CalculateItemsDiscounts reads it. The change amount comes from the
        /// first payment method that has cash details; with none, it stays 0.
        /// </summary>
        private void SetValues(ref IfoodModel model, Order order)
        {
            model.DeliveryFee = GetTotalDeliveryFee(order);
            model.PaymentsCodeZs = GetZSPaymentCode(order.payments);
            model.Voucher = GetTotalDiscountToApply(order);
            model.TotalPrice = order.total.orderAmount;
            model.SubTotal = order.total.subTotal;
            model.Troco = 0;

            foreach (var payment in order.payments.methods)
            {
                if (payment.cash != null)
                {
                    model.Troco = payment.cash.changeFor;
                    break;
                }
            }

            // Must run before InsertItems, which copies these per-item discounts into the item
            // rows.
            CalculateItemsDiscounts(order, (decimal)model.Voucher);
        }

        /// <summary>
        /// If the customer step fails, the customer fields stay empty but the order is still
        /// stored. CodMorada is set only when a positive address code comes back.
        /// </summary>
        private void SetCustomer(ref IfoodModel model, Order order)
        {
            int code = 0;

            if (!_customerService.Inserted(order, out code))
            {
                return;
            }

            if (code > 0)
            {
                model.CodMorada = code;
            }

            model.CustomerId = order.customer.id;
            model.CustomerName = order.customer.name;
            model.CustomerPhone = order.customer.phone.number;
            model.CustomerOrdersCount = order.customer.ordersCountOnMerchant;
            model.CustomerContribuinte = order.customer.documentNumber;
        }

        /// <summary>
        /// OrderType is stored as "DELIVERY" or else "TAKEOUT", so indoor orders are stored as
        /// takeout. When more than one section is present, the later blocks overwrite DeliveryDate,
        /// so indoor wins over takeout and takeout over delivery.
        /// </summary>
        private void SetHeaderData(ref IfoodModel model, Order order)
        {
            model.OrderId = order.id;
            model.Reference = order.id;
            model.ShortReference = order.displayId;
            model.Status = "PLACED";
            model.StatusConcluded = "S";
            model.OrderType = order.orderType;

            if (order.orderType != "DELIVERY")
            {
                model.OrderType = "TAKEOUT";
            }

            model.MerchantId = order.merchant.id;
            // Serialized before SetValues writes item discounts, so the stored JSON holds the
            // order as received.
            model.JsonOrder = JsonSerializer.Serialize(order);

            if (order.delivery != null)
            {
                model.DeliveryDate = DateTime.Parse(order.delivery.deliveryDateTime);
            }

            if (order.takeout != null)
            {
                model.DeliveryDate = DateTime.Parse(order.takeout.takeoutDateTime);
            }

            if (order.indoor != null)
            {
                model.DeliveryDate = DateTime.Parse(order.indoor.deliveryDateTime);
            }

            model.Agendado = order.orderTiming == "SCHEDULED" ? "S" : "N";
            model.PreparationDatetime = DateTime.Parse(order.preparationStartDateTime);
            model.CreatedAt = DateTime.Parse(order.createdAt);
        }

        /// <summary>
        /// The order row is saved before its items. A failure while adding the items returns false
        /// with the order row, and any customer changes, already stored. ForcedState replaces the
        /// initial "PLACED" status.
        /// </summary>
        public bool Inserted(Order order, string ForcedState = null)
        {
            var model = new IfoodModel();

            try
            {
                _logger.LogTrace("Inserindo pedido {order}", order.id);

                SetHeaderData(ref model, order);

                SetObservations(ref model, order);

                SetCustomer(ref model, order);

                SetDeliveryAddress(ref model, order);

                SetValues(ref model, order);

                if (ForcedState != null)
                {
                    model.Status = ForcedState;
                }

                _context.Add(model);

                _context.SaveChanges();

                _logger.LogTrace("Inserindo items do pedido {order}", order.id);

                InsertItems(order.id, order.items);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "OrderService.Inserted");

                return false;
            }
        }

        /// <summary>
        /// Altera o status de um pedido
        /// </summary>
        public void ChangeOrdersStatus(string order_id, string status)
        {
            // A missing order is only logged. Setting StatusConcluded to "S" takes the order out
            // of GetOrdersToNotify.
            var pedido = _context.Ifoods.Find(order_id);

            if (pedido == null)
            {
                _logger.LogWarning("Pedido não encontrado na BD - {order}", order_id);

                return;
            }

            _logger.LogTrace("Alterando status do pedido {order} p/ {status}", order_id, status);

            pedido.Status = status;
            pedido.StatusConcluded = "S";

            _context.Update(pedido);
            _context.SaveChanges();
        }

        /// <summary>
        /// Retorna todos os pedidos que só interessam notificar ao utilizador
        /// </summary>
        public List<IfoodModel> GetOrdersToNotify()
        {
            try
            {
                // Uses a two-day window back from the current local time and selects only rows
                // whose StatusConcluded is "N". On error, an empty list is returned.
                return _context.Ifoods
                 .Where(item =>
                     item.CreatedAt >= DateTime.Now.AddDays(-2)
                     && item.StatusConcluded == "N"
                 ).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "OrderService.GetOrdersToNotify");

                return new List<IfoodModel>();
            }
        }

        /// <summary>
        /// Retorna true se existirem pedidos na maquete que precisem notificar utilizador
        /// </summary>
        public bool HasOrdersToNotifyUser()
        {
            try
            {
                // Selects by Status, unlike GetOrdersToNotify, which selects by StatusConcluded.
                // True means at least one order from the last two days is in one of these four
                // statuses; on error it returns false.
                return _context.Ifoods.Where(item =>
                             item.CreatedAt >= DateTime.Now.AddDays(-2)
                             &&
                             (
                                  item.Status == "PLACED" ||
                                   item.Status == "CONSUMER_CANCELLATION_REQUESTED" ||
                                    item.Status == "CONSUMER_CANCELLATION_DENIED" ||
                                    item.Status == "CANCELLATION_REQUEST_FAILED"
                           )
                 )
                .Any();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "OrderService.HasOrdersToNotifyUser");

                return false;
            }
        }
    }
}

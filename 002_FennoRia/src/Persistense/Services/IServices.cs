using FennoRia.Domain.Entities;
using FennoRia.Persistense.Models;

namespace FennoRia.Persistense.Services;

/// <summary>
/// Where an order stands in the POS: not stored, stored from the marketplace only, or also taken as a delivery.
/// </summary>
public enum OrderInternalState
{
    NotFound,
    OnlyIfood,
    IfoodBravaNor
}

public interface IMerchantService
{
    List<string> GetMerchantIds();
    List<MerchantIdStates> GetMerchantStates();
}

public interface IOrderService
{
    bool Exists(string OrderId);
    OrderInternalState GetOrderInternalState(string OrderId);
    bool Inserted(Order order, string ForcedState = null);
    void ChangeOrdersStatus(string order_id, string status);
    List<IfoodModel> GetOrdersToNotify();
    bool HasOrdersToNotifyUser();
}

public interface ITillService
{
    DateTime GetCurrentDate();
}

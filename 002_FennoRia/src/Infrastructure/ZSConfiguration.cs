using Microsoft.Extensions.Configuration;

namespace FennoRia.Infrastructure;

public interface IZSConfiguration
{
    string ConnectionString { get; }
    MarketplaceApp FennoRiaApp { get; }
    BrokerSettings ZSBroker { get; }
    string RingstoneFile { get; }
    int Station { get; }
}

public class MarketplaceApp
{
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
}

public class BrokerSettings
{
    public string Host { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 1883;
    public string? User { get; set; }
    public string? Password { get; set; }
}

/// <summary>
/// The settings of section "ZSConfiguration" in appsettings.json.
/// </summary>
public class ZSConfiguration : IZSConfiguration
{
    public string ConnectionString { get; set; } = "";
    public MarketplaceApp FennoRiaApp { get; set; } = new();
    public BrokerSettings ZSBroker { get; set; } = new();
    public string RingstoneFile { get; set; } = "";
    public int Station { get; set; }

    /// <summary>
    /// Binding writes into this instance and its nested app and broker objects, so keys that are
    /// present override the defaults.
    /// </summary>
    public ZSConfiguration(IConfiguration configuration) => configuration.GetSection("ZSConfiguration").Bind(this);
}

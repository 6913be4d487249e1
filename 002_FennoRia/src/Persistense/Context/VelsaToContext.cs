/*
 * Entity Framework Core context for the POS tables: stores, station configuration, customers with
 * their options and addresses, marketplace orders with their items and payments, and deliveries.
 * The connection comes from configuration only when no options were supplied. The model gives each
 * entity its table, key and nullable columns.
 */
using Microsoft.EntityFrameworkCore;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Models;

namespace FennoRia.Persistense.Context;

/// <summary>
/// The POS database (SQL Server; the connection string is ZSConfiguration:ConnectionString). The tables are in
/// database/schema.sql.
/// </summary>
public class VelsaToContext : DbContext
{
    /// <summary>
    /// Kept for OnConfiguring, which EF calls when the context is first used rather than in the
    /// constructor.
    /// </summary>
    private readonly IZSConfiguration _config;

    public VelsaToContext(IZSConfiguration config) => _config = config;

    public DbSet<Lojaifood> Lojaifoods { get; set; } = null!;
    public DbSet<Configposto> Configpostos { get; set; } = null!;
    public DbSet<ClientesOpcoes> ClientesOpcoes { get; set; } = null!;
    public DbSet<ClientesMorada> ClientesMoradas { get; set; } = null!;
    public DbSet<Cliente> Clientes { get; set; } = null!;
    public DbSet<IfoodModel> Ifoods { get; set; } = null!;
    public DbSet<IfoodItem> IfoodItems { get; set; } = null!;
    public DbSet<Ifoodpagto> Ifoodpagtos { get; set; } = null!;
    public DbSet<Entrega> Entregas { get; set; } = null!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options configured beforehand take precedence; only otherwise does the configured
        // connection string apply.
        if (!optionsBuilder.IsConfigured)
            optionsBuilder.UseSqlServer(_config.ConnectionString);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ValueGeneratedNever makes the caller supply the code. EF then sends it in the insert
        // instead of expecting the database to generate it. The same setting is used for
        // clientes_moradas, clientes and entregas.
        modelBuilder.Entity<Lojaifood>(e => { e.ToTable("lojaifood"); e.HasKey(x => x.Codigo); e.Property(x => x.Codigo).ValueGeneratedNever(); });
        // Keyless, so EF can query configpostos but cannot track, update or delete its rows.
        modelBuilder.Entity<Configposto>(e => { e.ToTable("configpostos"); e.HasNoKey(); });
        // Composite key: a customer can have several options, but each code and option pair
        // appears at most once.
        modelBuilder.Entity<ClientesOpcoes>(e => { e.ToTable("clientes_opcoes"); e.HasKey(x => new { x.Codigo, x.Opcao }); });
        modelBuilder.Entity<ClientesMorada>(e => { e.ToTable("clientes_moradas"); e.HasKey(x => x.Codigo); e.Property(x => x.Codigo).ValueGeneratedNever(); });
        // Columns the services leave empty: a customer's RFID; an order's customer (when it could not be saved) and
        // delivery address (takeout and indoor orders).
        modelBuilder.Entity<Cliente>(e => { e.ToTable("clientes"); e.HasKey(x => x.Codigo); e.Property(x => x.Codigo).ValueGeneratedNever(); e.Property(x => x.Rfid).IsRequired(false); });
        modelBuilder.Entity<IfoodModel>(e =>
        {
            e.ToTable("ifood");
            e.HasKey(x => x.Reference);
            // Listed by name as strings, so renaming one of these IfoodModel properties means
            // changing the string here too.
            foreach (var column in new[] { "CustomerId", "CustomerName", "CustomerContribuinte", "CustomerPhone", "DeliveryAddressFormat", "DeliveryCountry" })
                e.Property(column).IsRequired(false);
            // Precision 18,6 keeps six decimal places of each coordinate.
            e.Property(x => x.DeliveryLatitude).HasPrecision(18, 6);
            e.Property(x => x.DeliveryLongitude).HasPrecision(18, 6);
        });
        // Turns off EF's OUTPUT clause when saving to ifood_items. SQL Server does not accept
        // OUTPUT without INTO on a table with enabled triggers.
        modelBuilder.Entity<IfoodItem>(e => { e.ToTable("ifood_items", t => t.UseSqlOutputClause(false)); e.HasKey(x => x.CodeId); });
        modelBuilder.Entity<Ifoodpagto>(e => { e.ToTable("ifoodpagto"); e.HasKey(x => x.Codigo); });
        modelBuilder.Entity<Entrega>(e => { e.ToTable("entregas"); e.HasKey(x => x.Numero); e.Property(x => x.Numero).ValueGeneratedNever(); });
    }
}

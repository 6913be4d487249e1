-- The POS tables the bridge reads and writes (SQL Server).
CREATE TABLE VERSAO (
    LOJA INT NOT NULL
);
GO
CREATE TABLE lojaifood (
    Codigo INT NOT NULL PRIMARY KEY,
    ClientId NVARCHAR(100) NOT NULL,
    ClientSecret NVARCHAR(200) NOT NULL,
    Nome NVARCHAR(100) NOT NULL,
    MerchantId NVARCHAR(100) NOT NULL,
    Status NVARCHAR(10) NULL,
    LastUpdate DATETIME NULL,
    ValidateDescription NVARCHAR(500) NULL,
    Reopenable INT NULL,
    ValidateState NVARCHAR(50) NULL,
    ValidateTitle NVARCHAR(200) NULL,
    ValidateSubtitle NVARCHAR(200) NULL,
    Interruptions NVARCHAR(MAX) NULL,
    NewInterruption NVARCHAR(MAX) NULL
);
GO
CREATE TABLE configpostos (
    Id INT NULL,
    Posto INT NULL,
    Seccao NVARCHAR(20) NULL,
    Chave NVARCHAR(100) NOT NULL,
    Valor NVARCHAR(MAX) NULL
);
GO
CREATE TABLE clientes (
    Id INT NULL,
    Codigo INT NOT NULL PRIMARY KEY,
    Nome NVARCHAR(100) NOT NULL,
    Morada NVARCHAR(200) NULL,
    Codpostal NVARCHAR(10) NULL,
    Codpostal1 NVARCHAR(10) NULL,
    Localidade NVARCHAR(100) NULL,
    Telefone NVARCHAR(30) NULL,
    Fax NVARCHAR(30) NULL,
    Telemovel NVARCHAR(30) NULL,
    Email NVARCHAR(100) NULL,
    Web NVARCHAR(100) NULL,
    Obs NVARCHAR(MAX) NULL,
    Datacriacao DATETIME NULL,
    Valormov DECIMAL(18,2) NULL,
    Valordivida DECIMAL(18,2) NULL,
    Contribuinte NVARCHAR(20) NULL,
    Limitecredito DECIMAL(18,2) NULL,
    Desconto DECIMAL(18,2) NULL,
    Saldo DECIMAL(18,2) NULL,
    Foto VARBINARY(MAX) NULL,
    Mododesconto INT NULL,
    Impressao INT NULL,
    Datanascimento DATETIME NULL,
    Nomecontacto NVARCHAR(100) NULL,
    Bloqueado INT NOT NULL DEFAULT 0,
    Rfid NVARCHAR(50) NULL,
    Retencao INT NULL,
    Isento SMALLINT NULL,
    Motivo NVARCHAR(100) NULL,
    Sujeitopassivo INT NULL,
    Ivacaixa INT NULL,
    Ivacaixainicio DATETIME NULL,
    Ivacaixafim DATETIME NULL,
    Pais NVARCHAR(5) NULL,
    Matricula NVARCHAR(20) NULL,
    Imprimeobs INT NULL,
    Percentagemretencao DECIMAL(18,2) NULL,
    Opcaopagamento INT NOT NULL DEFAULT 0,
    Obsaviso NVARCHAR(200) NULL,
    Esquecido INT NULL,
    Matriculas NVARCHAR(200) NULL
);
GO
CREATE TABLE clientes_opcoes (
    Codigo INT NOT NULL,
    Opcao NVARCHAR(50) NOT NULL,
    Valor NVARCHAR(200) NULL,
    PRIMARY KEY (Codigo, Opcao)
);
GO
CREATE TABLE clientes_moradas (
    Codigo INT NOT NULL PRIMARY KEY,
    Cliente INT NOT NULL,
    Morada NVARCHAR(200) NULL,
    Codpostal4 NVARCHAR(10) NULL,
    Codpostal3 NVARCHAR(10) NULL,
    Localidade NVARCHAR(100) NULL,
    Telefone NVARCHAR(30) NULL,
    Fax NVARCHAR(30) NULL,
    Telemovel NVARCHAR(30) NULL,
    NomeContacto NVARCHAR(100) NULL,
    Tipo INT NULL
);
GO
CREATE TABLE ifood (
    Reference NVARCHAR(100) NOT NULL PRIMARY KEY,
    ShortReference NVARCHAR(50) NOT NULL,
    CreatedAt DATETIME NULL,
    OrderType NVARCHAR(20) NOT NULL,
    MerchantId NVARCHAR(100) NOT NULL,
    PaymentsName NVARCHAR(100) NULL,
    PaymentsCode NVARCHAR(50) NULL,
    PaymentsValue DECIMAL(18,2) NULL,
    CustomerId NVARCHAR(100) NULL,
    CustomerName NVARCHAR(100) NULL,
    CustomerContribuinte NVARCHAR(20) NULL,
    CustomerPhone NVARCHAR(30) NULL,
    CustomerOrdersCount INT NULL,
    SubTotal DECIMAL(18,2) NULL,
    TotalPrice DECIMAL(18,2) NULL,
    DeliveryFee DECIMAL(18,2) NULL,
    DeliveryAddressFormat NVARCHAR(300) NULL,
    DeliveryCountry NVARCHAR(5) NULL,
    DeliveryState NVARCHAR(50) NULL,
    DeliveryCity NVARCHAR(100) NULL,
    DeliveryLatitude DECIMAL(18,6) NULL,
    DeliveryLongitude DECIMAL(18,6) NULL,
    DeliveryNeighborhood NVARCHAR(100) NULL,
    DeliveryStreetName NVARCHAR(200) NULL,
    DeliveryStreetNumber NVARCHAR(20) NULL,
    DeliveryPostalCode NVARCHAR(20) NULL,
    DeliveryDate DATETIME NULL,
    LocalizerId INT NULL,
    PreparationTime INT NULL,
    TakeOutTime INT NULL,
    TakeOutDate DATETIME NULL,
    PreparationDatetime DATETIME NULL,
    JsonOrder NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NOT NULL,
    LojaId NVARCHAR(100) NULL,
    OrderId NVARCHAR(100) NULL,
    Voucher DECIMAL(18,2) NULL,
    PaymentsCodeZs INT NULL,
    OldStatus NVARCHAR(50) NULL,
    CancelCode NVARCHAR(20) NULL,
    StatusConcluded NVARCHAR(1) NULL,
    CancelObs NVARCHAR(300) NULL,
    CodMorada INT NULL,
    Troco DECIMAL(18,2) NULL,
    PrintObs NVARCHAR(MAX) NULL,
    KitchenObs NVARCHAR(MAX) NULL,
    Agendado NVARCHAR(1) NULL
);
GO
CREATE TABLE ifood_items (
    CodeId INT IDENTITY(1,1) PRIMARY KEY,
    Id INT NULL,
    Name NVARCHAR(200) NOT NULL,
    Quantity INT NULL,
    Price DECIMAL(18,2) NULL,
    SubItemsPrice DECIMAL(18,2) NULL,
    TotalPrice DECIMAL(18,2) NULL,
    Discount DECIMAL(18,2) NULL,
    Addition DECIMAL(18,2) NULL,
    ExternalCode NVARCHAR(50) NULL,
    OrderId NVARCHAR(100) NULL,
    IdMaster INT NULL,
    Obs NVARCHAR(MAX) NULL
);
GO
CREATE TABLE ifoodpagto (
    Codigo NVARCHAR(50) NOT NULL PRIMARY KEY,
    Descricao NVARCHAR(100) NULL,
    Tipopagto INT NOT NULL,
    Ehonline INT NOT NULL
);
GO
CREATE TABLE entregas (
    Numero INT NOT NULL PRIMARY KEY,
    Doc NVARCHAR(20) NOT NULL,
    Hora DATETIME NULL,
    Entregue INT NULL,
    Estafeta INT NULL,
    Valor DECIMAL(18,2) NULL,
    Contacto NVARCHAR(100) NULL,
    Obs VARBINARY(MAX) NULL,
    Dataval DATETIME NULL,
    Cliente INT NULL,
    Serie NVARCHAR(10) NULL,
    Sync INT NULL,
    Morada NVARCHAR(200) NULL,
    Talao NVARCHAR(MAX) NULL,
    Observacoes NVARCHAR(MAX) NULL,
    Tipoentrega INT NULL,
    Levartroco DECIMAL(18,2) NULL,
    Marcada INT NULL,
    Tipopagamento INT NULL,
    Contribuinte NVARCHAR(20) NULL,
    Nome NVARCHAR(100) NULL,
    NumF INT NULL,
    SerieF NVARCHAR(10) NULL,
    DoctypeF NVARCHAR(10) NULL,
    Taxa DECIMAL(18,2) NULL,
    Mesa INT NULL,
    HoraEstafeta DATETIME NULL,
    Cancelada INT NULL,
    Numpedidocozinha INT NULL,
    Ifood NVARCHAR(100) NULL,
    LojaIfood NVARCHAR(100) NULL,
    IfoodFaturou NVARCHAR(1) NULL,
    CodMorada INT NULL
);
GO

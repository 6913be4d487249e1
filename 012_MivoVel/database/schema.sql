-- The tables the host reads: the stations' settings and the store's version row.
CREATE TABLE ConfigPostos (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Posto INT NOT NULL,
    Seccao NVARCHAR(20) NOT NULL,
    Chave NVARCHAR(100) NOT NULL,
    Valor NVARCHAR(MAX) NULL
);
GO
CREATE TABLE Versao (
    Loja INT NOT NULL,
    Serial NVARCHAR(200) NOT NULL
);
GO

-- The table the processor writes the scale's ticket lines into, in the column order of its INSERT ... VALUES.
-- The two columns the processor always sets to 0 are reserved1 and reserved2.
CREATE TABLE zenithregisters (
    nticket INT NOT NULL,
    operation INT NOT NULL,
    terminal INT NOT NULL,
    vendor INT NOT NULL,
    plu INT NOT NULL,
    quantity NVARCHAR(20) NOT NULL,
    price NVARCHAR(20) NOT NULL,
    isweight INT NOT NULL,
    reserved1 INT NOT NULL,
    reserved2 INT NOT NULL,
    datahora DATETIME NOT NULL
);

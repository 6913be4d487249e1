-- Sample rows for trying the host: station (posto) 1 uses the P630 terminal simulator of stubs/PaymentTerminals
-- on 127.0.0.1:5400; the store's serial is stored encrypted (ZSCryptography), as the host expects.
INSERT INTO Versao (Loja, Serial) VALUES (1, 'EEEFE7E5879A9A9A9B');
INSERT INTO ConfigPostos (Posto, Seccao, Chave, Valor) VALUES (1, 'OPCOES', 'MODELO DO TPA', '13');
INSERT INTO ConfigPostos (Posto, Seccao, Chave, Valor) VALUES (1, 'OPCOES', 'VERIFONE P630 IP', 'emulator-127.0.0.1:5400');

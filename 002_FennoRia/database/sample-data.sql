-- A store (number 1) with one marketplace merchant, for a first start against the marketplace stand-in.
INSERT INTO VERSAO (LOJA) VALUES (1);
INSERT INTO lojaifood (Codigo, ClientId, ClientSecret, Nome, MerchantId) VALUES (1, '', '', 'Pizzaria Centro', 'M1');

-- Stand-in ERP data for stubs/SqlServer (loaded after schema.sql; dates relative to the day it is loaded).
INSERT INTO filiais (filial, cod_filial, cgc_cpf, cidade, uf) VALUES
    ('LOJA CENTRO', '000001', '11.222.333/0001-81', 'SAO PAULO', 'SP'),
    ('LOJA SHOPPING', '000002', '11.222.333/0002-62', 'CAMPINAS', 'SP'),
    ('DEPOSITO', '000099', '11.222.333/0099-10', 'SAO PAULO', 'SP');   -- not a store: no LOJAS_VAREJO row

INSERT INTO lojas_varejo (codigo_filial, filial) VALUES ('000001', 'LOJA CENTRO'), ('000002', 'LOJA SHOPPING');

INSERT INTO administradoras_cartao (codigo_administradora, administradora, id_adquirente, id_bandeira, forma_pagamento, modalidade_qr) VALUES
    (1, 'CIELO VISA CREDITO', 1, 1, 'CR', NULL),
    (2, 'REDE MASTER DEBITO', 2, 2, 'DB', NULL),
    (3, 'OUTRA ADQUIRENTE', 0, 9, 'CR', NULL),
    (4, 'PIX QR BELTARO', 9, 99, 'XX', 4);

INSERT INTO clientes_varejo (codigo_cliente, cliente_varejo, cpf_cgc, email, sexo, aniversario, pais, uf, cidade, cep,
    endereco, complemento, ddd, telefone, ddd_celular, celular) VALUES
    ('C00001', 'MARIA DA SILVA', '123.456.789-09', 'maria@cliente.example', 'F', DATE '1985-04-12', 'BRASIL', 'SP',
     'SAO PAULO', '01310-100', 'AV PAULISTA, 1000', 'APTO 12', '11', '33334444', '11', '999998888'),
    ('C00002', 'JOAO PEREIRA', '987.654.321-00', NULL, 'M', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);

-- Card receipts: today and the three days before for the two stores, plus a cheque (not a card) and a
-- Pix payment (modality 4, payment form XX, an end-to-end id as NSU) with its consumer and sale items.
INSERT INTO ctb_cheque_cartao (cod_filial, lancamento, item, loja_parcela, data_emissao, indica_cartao, codigo_administradora,
    parcelas, valor, taxa, nsu, autorizacao, id_transacao, localizador, loja_lancamento_caixa, loja_terminal,
    venda_documento, codigo_consumidor, id_end_to_end) VALUES
    ('000001', 1001, 1, '01', CURRENT_DATE,     true,  1, 3, 300.00, 2.50, '000123456', 'A1B2C3', 'TID0001', 'LOC1001', '0001001', '001', 'T1001', NULL, NULL),
    ('000001', 1002, 1, '01', CURRENT_DATE,     true,  2, 1,  45.90, 1.20, '',          '654321', 'TID0002', 'LOC1002', '0001002', '001', 'T1002', NULL, NULL),
    ('000001', 1003, 1, '01', CURRENT_DATE,     true,  4, 1, 129.80, 0.99, 'E11222333202401011200ABCDEF123456', '', 'TID0003', 'LOC1003', '0001003', '001', 'T1003', 'C00001', 'E11222333202401011200ABCDEF123456'),
    ('000001', 1004, 1, '01', CURRENT_DATE,     false, NULL, 1, 80.00, 0, NULL, NULL, NULL, NULL, '0001004', '001', 'T1004', NULL, NULL),
    ('000001',  901, 1, '01', CURRENT_DATE - 1, true,  1, 2, 210.00, 2.50, '000111222', 'Z9Y8X7', 'TID0901', 'LOC0901', '0000901', '002', 'T0901', NULL, NULL),
    ('000001',  902, 1, '01', CURRENT_DATE - 1, true,  4, 1,  59.90, 0.99, 'E11222333202401021500FEDCBA654321', '', 'TID0902', 'LOC0902', '0000902', '002', 'T0902', 'C00002', 'E11222333202401021500FEDCBA654321'),
    ('000001',  801, 1, '01', CURRENT_DATE - 3, true,  3, 1,  15.00, 1.00, '000333444', '112233', 'TID0801', 'LOC0801', '0000801', '001', 'T0801', NULL, NULL),
    ('000002', 2001, 1, '01', CURRENT_DATE,     true,  2, 1,  99.99, 1.20, '000555666', '445566', 'TID2001', 'LOC2001', '0002001', '001', 'S2001', NULL, NULL),
    ('000002', 2001, 2, '01', CURRENT_DATE,     true,  1, 2,  60.00, 2.50, '000555667', '445567', 'TID2002', 'LOC2001', '0002001', '001', 'S2001', NULL, NULL),
    ('000002', 1901, 1, '01', CURRENT_DATE - 2, true,  1, 1,  35.50, 2.50, '000777888', '778899', 'TID1901', 'LOC1901', '0001901', '001', 'S1901', NULL, NULL);

INSERT INTO loja_venda_produto (codigo_filial, ticket, item, produto, desc_produto, qtde, preco_liquido) VALUES
    ('000001', 'T1003', 1, 'P0001', 'CAMISETA BASICA', 2, 49.90),
    ('000001', 'T1003', 2, 'P0002', 'MEIA ESPORTIVA', 1, 30.00),
    ('000001', 'T0902', 1, 'P0003', 'BONE', 1, 59.90);

INSERT INTO parametros (parametro, valor_atual, desc_parametro) VALUES
    ('DATA_INI_EQUALS', '', 'Data inicial da extracao atrasada Equals (vazio: DiasMaximosIntegracao)'),
    ('EQUALS_ID_RELATORIO_VEN', '12', 'Id do relatorio de vendas Equals'),
    ('EQUALS_ID_RELATORIO_FIN', '13', 'Id do relatorio financeiro Equals');

-- Report requests: one waiting for the API to ask Equals (no ID_GERACAO yet), one already downloaded.
INSERT INTO ctb_controle_relatorio_equals (id_relatorio, data_ini, data_fim, id_geracao, status_geracao, quantidade_paginas, data_criacao) VALUES
    (12, CURRENT_DATE - 1, CURRENT_DATE - 1, NULL, 1, 0, LOCALTIMESTAMP),
    (12, CURRENT_DATE - 2, CURRENT_DATE - 2, 7001, 7, 1, LOCALTIMESTAMP - interval '1 day');

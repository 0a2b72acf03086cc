CREATE TABLE parametro_sistema (
    tempo_padrao_processamento integer NOT NULL,
    diretorio_importacao text NOT NULL
);

CREATE TABLE documento_eletronico (
    chave_acesso char(44) PRIMARY KEY,
    tipo text NOT NULL,
    xml text NOT NULL,
    data_importacao timestamp NOT NULL DEFAULT now()
);

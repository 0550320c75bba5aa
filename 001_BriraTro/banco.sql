-- The customer's database in its plainest form (sqlite3 banco.db < banco.sql).
-- One BioNN table per terminal; these are the terminals of the README's start example.
CREATE TABLE UsuariosBioLM (Codigo INTEGER PRIMARY KEY AUTOINCREMENT, Cartao TEXT, Template1 TEXT, Template2 TEXT);
CREATE TABLE Bio01 (CodigoUsuario INTEGER);
CREATE TABLE Bio02 (CodigoUsuario INTEGER);

// Stand-in for the fingerprint module inside an Inner terminal (a device, not rebuilt here): plays
// the family it is told, keeps its users and their templates in memory, and answers the library's
// biometric requests with the layouts the library's parsing code reads. No matching algorithm: a
// finger matches a template when their bytes are equal (both cut or padded with zeros to the
// family's template size).
// Settings (environment): TERMINAL_BIO the family: emulado, light, naoemulado (old Nitgen, firmware
// 1-5), nitgen, cama, sagem; unset: no module. TERMINAL_BIO_MODELO the model: a code for the old
// Nitgen (default light 1, emulado 4, naoemulado 80), text for the others (default the family's
// name). TERMINAL_BIO_VERSAO the version, "major.minor" for the old Nitgen (default 1.0).
// TERMINAL_BIO_PAGINA users per list page (default 100). TERMINAL_DEDO a file whose bytes are the
// finger on the sensor (no such file: no finger).
// Standard input orders: dedo <hex> puts that finger on the sensor (it takes the place of the
// file), dedo alone lifts it; usuarios lists what it holds.
// Requests (old Nitgen: command 120, reply poll 220, 17 bytes, type at [0], result at [0], fields
// from [1], users as ASCII; others: 140, poll 240, 18 bytes, [0] family 0/1/2, type at [1], result
// at [1], fields from [2], users as 8 BCD bytes each digit pair plus one):
//   1 model, 2 version, 3 count, 10/11 list page (ASCII/BCD, page then last page and page size;
//   the page comes on read 222), 20 user record (size; the record comes on read 221 emulated, 231
//   others), 21 delete, 23 enrol (step, user; step 0 stores the finger as template 1, step 3, the
//   "other finger", as template 2), 30 verify user, 31 identify (card follows), 33 sensor template
//   (size; the template comes on read 223), 60 identification/verification (result byte follows).
//   Commands 121 (emulated) / 131 insert a user record, 123 matches the template sent with the
//   finger. Results: 0 not ready (no finger on the sensor, or no request), 1 yes/done, 2 no/none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs
{
    public partial class ModuloBio
    {
        public enum Familia { Emulado, Light, NaoEmulado, Nitgen, Cama, Sagem }

        /// <summary>Where each family keeps card and templates in a user record (insert and read).</summary>
        class Leiaute
        {
            public int Cartao, CartaoLido, Digitos, T1, T2, Tamanho, Total1, Total2;
            public byte[] Cabecalho = new byte[0];
            public bool TamanhosEm48, ContagemEm12;
        }

        class Usuario
        {
            public string Cartao;
            public List<byte[]> Templates = new List<byte[]>();
        }

        public readonly Familia Tipo;
        public string Modelo, Versao, ArquivoDedo;
        public int PorPagina;
        /// <summary>The finger put on the sensor through standard input; null: the file's.</summary>
        public byte[] Dedo;
        public byte Identificacao = 1, Verificacao = 1;
        readonly Leiaute leiaute;
        readonly List<Usuario> usuarios = new List<Usuario>();
        byte[] pedido, resposta, leitura;
        byte comandoPedido;

        bool Antiga { get { return Tipo <= Familia.NaoEmulado; } }
        bool Emulado { get { return Tipo <= Familia.Light; } }
        int Resultado { get { return Antiga ? 0 : 1; } }
        int Campos { get { return Antiga ? 1 : 2; } }

        public ModuloBio(Familia tipo)
        {
            Tipo = tipo;
            Modelo = Antiga ? (tipo == Familia.Light ? "1" : tipo == Familia.Emulado ? "4" : "80") : tipo.ToString().ToUpper();
            Versao = "1.0";
            PorPagina = 100;
            switch (tipo)
            {
                case Familia.Emulado: leiaute = new Leiaute { Cartao = 1, CartaoLido = 1, Digitos = 10, T1 = 28, T2 = 432, Tamanho = 404, Total1 = 844, Total2 = 844 }; break;
                case Familia.Light: leiaute = new Leiaute { Cartao = 1, CartaoLido = 1, Digitos = 8, T1 = 27, T2 = 427, Tamanho = 400, Total1 = 844, Total2 = 844 }; break;
                case Familia.Cama: leiaute = new Leiaute { Cartao = 5, CartaoLido = 5, T1 = 68, T2 = 570, Tamanho = 502, Total1 = 570, Total2 = 1072, Cabecalho = new byte[] { 0x55, 0x55, 0xAA, 0xAA }, TamanhosEm48 = true }; break;
                case Familia.Sagem: leiaute = new Leiaute { Cartao = 1, CartaoLido = 2, T1 = 17, T2 = 273, Tamanho = 256, Total1 = 273, Total2 = 529, Cabecalho = new byte[] { 2 }, ContagemEm12 = true }; break;
                default: leiaute = new Leiaute { Cartao = 5, CartaoLido = 5, T1 = 68, T2 = 472, Tamanho = 404, Total1 = 472, Total2 = 876, Cabecalho = new byte[] { 0xC3, 0, 0, 0 }, TamanhosEm48 = true }; break;
            }
        }

        /// <summary>The module the settings ask for, or null when TERMINAL_BIO is unset.</summary>
        public static ModuloBio DoAmbiente()
        {
            string familia = Environment.GetEnvironmentVariable("TERMINAL_BIO");
            if (string.IsNullOrEmpty(familia)) return null;
            var m = new ModuloBio((Familia)Enum.Parse(typeof(Familia), familia, true));
            m.Modelo = Environment.GetEnvironmentVariable("TERMINAL_BIO_MODELO") ?? m.Modelo;
            m.Versao = Environment.GetEnvironmentVariable("TERMINAL_BIO_VERSAO") ?? m.Versao;
            m.PorPagina = int.Parse(Environment.GetEnvironmentVariable("TERMINAL_BIO_PAGINA") ?? "100");
            m.ArquivoDedo = Environment.GetEnvironmentVariable("TERMINAL_DEDO");
            return m;
        }

        /// <summary>An order from standard input; false when it is not the module's.</summary>
        public bool Executar(string[] p)
        {
            if (p[0] == "dedo") Dedo = p.Length > 1 ? Hex(p[1]) : null;
            else if (p[0] == "usuarios")
                foreach (var u in usuarios) Escrever("usuario " + u.Cartao + " com " + u.Templates.Count + " template(s)");
            else return false;
            return true;
        }

        /// <summary>A command the terminal took: a request (120/140), an insert (121/131) or a match (123).</summary>
        public void Comando(byte comando, byte[] dados)
        {
            if (ComandoExtra(comando, dados)) return;
            if (comando != (Antiga ? 120 : 140) && comando != (Emulado ? 121 : 131) && comando != 123) return;
            comandoPedido = comando;
            pedido = dados;
            resposta = null;
        }

        /// <summary>The data for a read the module answers (poll, record, list page, sensor template), else null.</summary>
        public byte[] Ler(byte comando, int tamanho)
        {
            byte[] r = LerExtra(comando, tamanho);
            if (r != null) return r;
            if (comando == (Antiga ? 220 : 240)) r = Responder(tamanho);
            else if (comando == (Emulado ? 221 : 231) || comando == 222 || comando == 223) r = leitura;
            else return null;
            if (r == null) return null;
            Array.Resize(ref r, tamanho);
            return r;
        }

        /// <summary>The reply to the pending request, worked out once it is no longer "not ready".</summary>
        byte[] Responder(int tamanho)
        {
            if (resposta != null) return resposta;
            var r = new byte[tamanho];
            if (pedido == null) return r;
            if (!Antiga) r[0] = comandoPedido == 140 ? pedido[0] : (byte)(Tipo - Familia.Nitgen);
            byte tipo = comandoPedido == 140 || comandoPedido == 120 ? pedido[Antiga ? 0 : 1] : comandoPedido;
            r[Resultado] = Tratar(tipo, r);
            Escrever("pedido " + tipo + " -> " + r[Resultado]);
            if (r[Resultado] != 0) resposta = r;
            return r;
        }

        /// <summary>Carries out one request and fills in its reply fields; returns the result byte.</summary>
        byte Tratar(byte tipo, byte[] r)
        {
            int c = Campos;
            byte[] dedo = LerDedo();
            Usuario u;
            switch (tipo)
            {
                case 1:
                    if (Antiga) r[c] = byte.Parse(Modelo); else Texto(Modelo, r, c);
                    return 1;
                case 2:
                    if (Antiga) { string[] v = Versao.Split('.'); r[c] = byte.Parse(v[0]); r[c + 1] = byte.Parse(v[1]); }
                    else Texto(Versao, r, c);
                    return 1;
                case 3:
                    Numero(usuarios.Count, r, c);
                    return 1;
                case 10:
                case 11:
                    int pagina = pedido[c], ultima = Math.Max(0, (usuarios.Count - 1) / PorPagina);
                    int largura = tipo == 10 ? leiaute.Digitos : 8;
                    var lista = usuarios.Skip(pagina * PorPagina).Take(PorPagina).ToList();
                    leitura = new byte[4 + lista.Count * largura];
                    Numero(lista.Count, leitura, 0);
                    Numero(largura, leitura, 2);
                    for (int i = 0; i < lista.Count; i++)
                        (tipo == 10 ? Ascii(lista[i].Cartao, largura) : Bcd(lista[i].Cartao)).CopyTo(leitura, 4 + i * largura);
                    r[c] = (byte)pagina;
                    r[c + 1] = (byte)ultima;
                    Numero(leitura.Length, r, c + 2);
                    return 1;
                case 20:
                    if ((u = Achar(LerCartao(c))) == null) return 2;
                    leitura = Registro(u);
                    Numero(leitura.Length, r, c);
                    return 1;
                case 21:
                    if ((u = Achar(LerCartao(c))) == null) return 2;
                    usuarios.Remove(u);
                    return 1;
                case 23:
                    if (dedo == null) return 0;
                    string cartao = LerCartao(c + 1);
                    if ((u = Achar(cartao)) == null) usuarios.Add(u = new Usuario { Cartao = cartao });
                    if (pedido[c] == 0) u.Templates.Clear();
                    if (u.Templates.Count == 0 || (pedido[c] == 3 && u.Templates.Count == 1)) u.Templates.Add(dedo);
                    return 1;
                case 30:
                    if (dedo == null) return 0;
                    u = Achar(LerCartao(c));
                    return (byte)(u != null && u.Templates.Any(t => t.SequenceEqual(dedo)) ? 1 : 2);
                case 31:
                    if (dedo == null) return 0;
                    u = usuarios.FirstOrDefault(x => x.Templates.Any(t => t.SequenceEqual(dedo)));
                    if (u == null) return 2;
                    (Antiga ? Ascii(u.Cartao, 16) : Bcd(u.Cartao)).CopyTo(r, c);
                    return 1;
                case 33:
                    if (dedo == null) return 0;
                    leitura = dedo;
                    Numero(dedo.Length, r, c);
                    return 1;
                case 60:
                    bool valido = pedido[c] <= 1 && pedido[c + 1] <= 1;
                    if (valido) { Identificacao = pedido[c]; Verificacao = pedido[c + 1]; }
                    r[c] = (byte)(valido ? 1 : 2);
                    return 1;
                case 121:
                case 131:
                    Inserir(pedido);
                    return 1;
                case 123:
                    if (dedo == null) return 0;
                    return (byte)(Ajustar(pedido).SequenceEqual(dedo) ? 1 : 2);
            }
            return TratarExtra(tipo);
        }

        void Inserir(byte[] d)
        {
            var l = leiaute;
            string cartao = Emulado ? Encoding.ASCII.GetString(d, l.Cartao, l.Digitos).TrimStart('0')
                                    : DeBcd(d.Skip(l.Cartao).Take(8));
            Usuario u = Achar(cartao);
            if (u == null) usuarios.Add(u = new Usuario { Cartao = cartao });
            u.Templates.Clear();
            u.Templates.Add(d.Skip(l.T1).Take(l.Tamanho).ToArray());
            if (d.Length >= l.T2 + l.Tamanho) u.Templates.Add(d.Skip(l.T2).Take(l.Tamanho).ToArray());
        }

        /// <summary>The user's record as the library reads it back (MontarDigitalRecebida).</summary>
        byte[] Registro(Usuario u)
        {
            var l = leiaute;
            bool dois = u.Templates.Count > 1 || Emulado;
            var d = new byte[dois ? l.Total2 : l.Total1];
            l.Cabecalho.CopyTo(d, 0);
            (Emulado ? Ascii(u.Cartao, l.Digitos) : Bcd(u.Cartao)).CopyTo(d, l.CartaoLido);
            if (l.TamanhosEm48) { Numero(l.Tamanho, d, 48); if (dois) Numero(l.Tamanho, d, 50); }
            if (l.ContagemEm12) d[12] = (byte)(dois ? 2 : 1);
            u.Templates[0].CopyTo(d, l.T1);
            if (dois) u.Templates[u.Templates.Count - 1].CopyTo(d, l.T2);
            return d;
        }

        byte[] LerDedo()
        {
            byte[] d = Dedo ?? (ArquivoDedo != null && File.Exists(ArquivoDedo) ? File.ReadAllBytes(ArquivoDedo) : null);
            return d == null ? null : Ajustar(d);
        }

        byte[] Ajustar(byte[] t)
        {
            var r = new byte[leiaute.Tamanho];
            Array.Copy(t, r, Math.Min(t.Length, r.Length));
            return r;
        }

        Usuario Achar(string cartao)
        {
            return usuarios.FirstOrDefault(u => u.Cartao == cartao);
        }

        /// <summary>The user field of a request: ASCII digits (old Nitgen) or 8 BCD bytes.</summary>
        string LerCartao(int posicao)
        {
            if (!Antiga) return DeBcd(pedido.Skip(posicao).Take(8));
            return new string(pedido.Skip(posicao).TakeWhile(b => b >= '0' && b <= '9').Select(b => (char)b).ToArray()).TrimStart('0');
        }

        static string DeBcd(IEnumerable<byte> bcd)
        {
            return string.Concat(bcd.Where(b => b != 0).Select(b => (b - 1).ToString("x2"))).TrimStart('0');
        }

        static byte[] Bcd(string cartao)
        {
            string s = cartao.PadLeft(16, '0');
            return Enumerable.Range(0, 8).Select(i => (byte)(Convert.ToInt32(s.Substring(i * 2, 2), 16) + 1)).ToArray();
        }

        static byte[] Ascii(string cartao, int digitos)
        {
            return Encoding.ASCII.GetBytes(cartao.PadLeft(digitos, '0'));
        }

        static void Texto(string texto, byte[] r, int posicao)
        {
            Encoding.ASCII.GetBytes(texto.PadRight(16).Substring(0, 16)).CopyTo(r, posicao);
        }

        static void Numero(int valor, byte[] r, int posicao)
        {
            r[posicao] = (byte)(valor / 256);
            r[posicao + 1] = (byte)valor;
        }

        static byte[] Hex(string s)
        {
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
        }

        void Escrever(string s)
        {
            Console.WriteLine("[bio " + Tipo.ToString().ToLower() + "] " + s);
        }
    }
}

// Stand-in for one Inner terminal (a device, not rebuilt here): plays one terminal over TCP against
// the library's listener (Brimeno.Inner, number or IP mode).
// Start: mono Terminal.exe [numero] [porta] [host] [local]; each one unset falls back to
// TERMINAL_NUMERO, TERMINAL_PORTA, TERMINAL_HOST, TERMINAL_LOCAL, then 1, 3570, 127.0.0.1, any.
// local is the address its socket is bound to (127.0.0.2, 127.0.0.3, ...), so that several
// terminals can be told apart by IP on one machine. It connects, and connects again 1 s after
// the host closes its socket (or refuses it).
// On its own it answers:
//   a read (command > 0xC7): 216 with its number (23 data bytes: [0] number-1 mod 100,
//     [21..22] number-1 div 100); any other with the frames queued by `data`, one frame each, the
//     next after the host acks the last, until the size asked for is covered; none queued: a NACK;
//   a command (<= 0xC7): as `resposta` says; one over 500 bytes comes in chunks, each but the last
//     answered with a long-ack.
// Standard input, one order a line:
//   data <hex>              queue one data frame for the next read
//   ticket <tipo> [hex]     send a ticket: tipo 0 or 1 offline (padded to 24 bytes), 10 or 11 online
//   resposta ack|nack|nada  how commands are answered from now on (starts as ack)
//   bytes <hex>             send these bytes as they are
//   fechar | conectar       close its socket and stay off | connect again
//   sair                    end (so does the end of the input)
// With a fingerprint module (TERMINAL_BIO set to its family; ModuloBio.cs tells its settings and
// orders: TERMINAL_BIO_MODELO, TERMINAL_BIO_VERSAO, TERMINAL_BIO_PAGINA, TERMINAL_DEDO, dedo <hex>,
// usuarios) it also answers the biometric requests, polls and reads from the module's state.
// It writes what it gets and sends on standard output.
// Frames, as the library's code reads and builds them (terminal -> host):
//   data   [size hi, size lo, number-1 mod 100, command, 0, data...]   (size counts all bytes)
//   ticket the same with command 0xE6; data [tipo div 10, tipo mod 10, ...]
//   ack [06 06 00 command 00]   nack [15 15 00 command 00]   long-ack [00 07 01 06 00 00 00]
// (host -> terminal): command [size hi, size lo, command, data...]; chunk [size hi, size lo, 0,
//   n, offset hi, offset lo, total hi, total lo, command, data...]; read [size hi, size lo,
//   command, reply size hi, reply size lo, data...]; response [byte, command] (two bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public class Terminal
    {
        public readonly int Numero;
        readonly string host, local;
        readonly int porta;
        TcpClient cliente;
        Thread laco;
        volatile bool ligado;
        readonly Queue<byte[]> dados = new Queue<byte[]>();
        string resposta = "ack";
        byte lendo, aguardandoAck;
        int faltam;
        MemoryStream pedacos;
        /// <summary>The fingerprint module, or null for a terminal without one.</summary>
        public ModuloBio Modulo;

        /// <summary>Data of the last command (chunks joined) or read taken.</summary>
        public byte[] UltimosDados { get; private set; }
        /// <summary>Every line it writes, as it writes it.</summary>
        public event Action<string> Escreveu;

        public Terminal(int numero, int porta = 3570, string host = "127.0.0.1", string local = null)
        {
            Numero = numero;
            this.porta = porta;
            this.host = host;
            this.local = local;
        }

        static void Main(string[] args)
        {
            Func<int, string, string, string> arg = (i, env, padrao) =>
                args.Length > i ? args[i] : Environment.GetEnvironmentVariable(env) ?? padrao;
            var t = new Terminal(int.Parse(arg(0, "TERMINAL_NUMERO", "1")), int.Parse(arg(1, "TERMINAL_PORTA", "3570")), arg(2, "TERMINAL_HOST", "127.0.0.1"), arg(3, "TERMINAL_LOCAL", null));
            t.Modulo = ModuloBio.DoAmbiente();
            t.Conectar();
            string linha;
            while ((linha = Console.ReadLine()) != null && linha.Trim() != "sair")
                t.Executar(linha);
            t.Fechar();
        }

        public void Conectar()
        {
            if (laco != null && laco.IsAlive) return;
            ligado = true;
            laco = new Thread(() =>
            {
                while (ligado)
                {
                    try
                    {
                        var c = new TcpClient(new IPEndPoint(local == null ? IPAddress.Any : IPAddress.Parse(local), 0)) { NoDelay = true };
                        try { c.Connect(host, porta); } catch (SocketException) { c.Close(); throw; }
                        lock (this) { cliente = c; faltam = 0; pedacos = null; aguardandoAck = 0; }
                        Escrever("conectado a " + host + ":" + porta);
                        Ler(c);
                    }
                    catch (SocketException) { }
                    if (ligado) Thread.Sleep(1000);
                }
            }) { IsBackground = true };
            laco.Start();
        }

        public void Fechar()
        {
            ligado = false;
            lock (this) { if (cliente != null) cliente.Close(); }
            if (laco != null) laco.Join(5000);
        }

        public void Executar(string linha)
        {
            string[] p = linha.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return;
            switch (p[0])
            {
                case "fechar": Fechar(); return;
                case "conectar": Conectar(); return;
            }
            lock (this)
            {
                switch (p[0])
                {
                    case "data": dados.Enqueue(Hex(p[1])); break;
                    case "resposta": resposta = p[1]; break;
                    case "bytes": Enviar(Hex(p[1])); break;
                    case "ticket":
                        int tipo = int.Parse(p[1]);
                        var t = new List<byte> { (byte)(tipo / 10), (byte)(tipo % 10) };
                        t.AddRange(Hex(p.Length > 2 ? p[2] : ""));
                        while (tipo < 10 && t.Count < 24) t.Add(0);
                        Quadro(0xE6, t.ToArray());
                        break;
                    default: if (Modulo == null || !Modulo.Executar(p)) Escrever("ordem desconhecida: " + linha); break;
                }
            }
        }

        void Ler(TcpClient c)
        {
            var buf = new List<byte>();
            var bloco = new byte[4096];
            try
            {
                int n;
                while ((n = c.GetStream().Read(bloco, 0, bloco.Length)) > 0)
                {
                    buf.AddRange(bloco.Take(n));
                    lock (this) { while (Tratar(buf)) { } }
                }
            }
            catch (Exception e) { Escrever(e.GetType().Name); }
            c.Close();
            Escrever("desconectado");
        }

        /// <summary>Takes one whole message off the front of buf; false while it is not all there.</summary>
        bool Tratar(List<byte> buf)
        {
            if (buf.Count < 2) return false;
            // A response, also one to an earlier frame that comes late: no frame from the host is
            // 06xx bytes long.
            if (buf[1] == 0xE6 || (buf[0] == 6 && buf[1] > 0xC7))
            {
                byte[] r = Tirar(buf, 2);
                Escrever("<- resposta " + Hex(r));
                if (r[1] == aguardandoAck)
                {
                    aguardandoAck = 0;
                    ProximoDado();
                }
                return true;
            }
            int tamanho = buf[0] * 256 + buf[1];
            if (buf.Count < tamanho) return false;
            byte[] f = Tirar(buf, tamanho);
            if (pedacos != null || tamanho > 503) Pedaco(f);
            else if (f[2] > 0xC7) Leitura(f[2], f[3] * 256 + f[4], f.Skip(5).ToArray());
            else Comando(f[2], f.Skip(3).ToArray());
            return true;
        }

        void Leitura(byte comando, int tamanho, byte[] pedido)
        {
            UltimosDados = pedido;
            Escrever(string.Format("<- leitura {0:X2} de {1} bytes {2}", comando, tamanho, Hex(pedido)));
            switch (comando)
            {
                case 216:
                    var id = new byte[23];
                    id[0] = (byte)((Numero - 1) % 100);
                    id[21] = (byte)((Numero - 1) / 100 / 256);
                    id[22] = (byte)((Numero - 1) / 100 % 256);
                    Quadro(216, id);
                    break;
                default:
                    byte[] m = Modulo == null ? null : Modulo.Ler(comando, tamanho);
                    if (m != null) dados.Enqueue(m);
                    if (dados.Count == 0) { Enviar(0x15, 0x15, 0, comando, 0); break; }
                    lendo = comando;
                    faltam = tamanho;
                    ProximoDado();
                    break;
            }
        }

        void ProximoDado()
        {
            if (faltam <= 0 || dados.Count == 0) return;
            byte[] d = dados.Dequeue();
            faltam -= d.Length;
            Quadro(lendo, d);
        }

        void Pedaco(byte[] f)
        {
            pedacos = pedacos ?? new MemoryStream();
            pedacos.Write(f, 9, f.Length - 9);
            int total = f[6] * 256 + f[7];
            Escrever(string.Format("<- pedaco {0} de {1} bytes", f[3], f.Length - 9));
            if (total > 0 ? pedacos.Length < total : f.Length - 9 >= 500)
            {
                Enviar(0, 7, 1, 6, 0, 0, 0);
                return;
            }
            byte[] d = pedacos.ToArray();
            pedacos = null;
            Comando(f[8], d);
        }

        void Comando(byte comando, byte[] d)
        {
            UltimosDados = d;
            Escrever(string.Format("<- comando {0:X2} com {1} bytes", comando, d.Length));
            if (Modulo != null) Modulo.Comando(comando, d);
            if (resposta == "ack") Enviar(6, 6, 0, comando, 0);
            else if (resposta == "nack") Enviar(0x15, 0x15, 0, comando, 0);
            byte[] bilhete = Modulo == null ? null : Modulo.Bilhete();
            if (bilhete != null) Quadro(0xE6, bilhete);
        }

        void Quadro(byte comando, byte[] d)
        {
            int tamanho = d.Length + 5;
            aguardandoAck = comando;
            Enviar(new byte[] { (byte)(tamanho / 256), (byte)tamanho, (byte)((Numero - 1) % 100), comando, 0 }.Concat(d).ToArray());
        }

        void Enviar(params byte[] b)
        {
            Escrever("-> " + Hex(b));
            try { cliente.GetStream().Write(b, 0, b.Length); }
            catch (Exception e) { Escrever("falhou: " + e.Message); }
        }

        static byte[] Tirar(List<byte> buf, int n)
        {
            byte[] r = buf.Take(n).ToArray();
            buf.RemoveRange(0, Math.Min(n, buf.Count));
            return r;
        }

        static byte[] Hex(string s)
        {
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
        }

        static string Hex(byte[] b)
        {
            return b.Length > 32 ? BitConverter.ToString(b, 0, 32).Replace("-", "") + "...(" + b.Length + ")" : BitConverter.ToString(b).Replace("-", "");
        }

        void Escrever(string s)
        {
            Console.WriteLine("[terminal " + Numero + "] " + s);
            var e = Escreveu;
            if (e != null) e(s);
        }
    }
}

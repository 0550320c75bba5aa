using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.Interface;
using Stubs;
using Xunit;

// Jobs T7-T10: InnerIPInterface (IP mode), BlockingInterface, AssincronaInterface and the logs,
// against the terminal stand-in (stubs/Terminal) on 127.0.0.1. The listeners and terminal tables
// are static, so these run in the Transporte collection, one at a time, on ports 25721-25729 with
// terminals 21-29 (in IP mode bound to 127.0.0.21-29).
[Collection("Transporte")]
public class ModosTests
{
    /// <summary>The events and the stand-ins' lines as text ("Ack 127.0.0.21 16", "[21] -> ...").</summary>
    private class Linhas : Esperas, IDisposable
    {
        private readonly List<Terminal> terminais = new List<Terminal>();

        public Terminal Terminal(int numero, int porta, string local = null)
        {
            var t = new Terminal(numero, porta, "127.0.0.1", local);
            t.Escreveu += l => Anotar("[" + numero + "] " + l);
            terminais.Add(t);
            t.Conectar();
            return t;
        }

        public void Dispose()
        {
            foreach (Terminal t in terminais) t.Fechar();
        }
    }

    private static string Hex(byte[] b)
    {
        // Uppercase hex with no separators, e.g. {1, 2, 0xAA} gives "0102AA", the form the
        // expected strings use.
        return BitConverter.ToString(b).Replace("-", "");
    }

    /// <summary>Asks again every 10 ms for up to 5 s until the answer is true.</summary>
    private static void Ate(Func<bool> condicao)
    {
        // The condition is checked before each sleep, so the assertion fails only once five
        // seconds pass with the answer still false.
        for (DateTime fim = DateTime.Now.AddSeconds(5); !condicao(); Thread.Sleep(10))
            Assert.True(DateTime.Now < fim, "sem resposta em 5 s");
    }

    private static InnerIPInterface InnerIP(Linhas l, int porta)
    {
        var ip = new InnerIPInterface();
        ip.OnConnected += (s, e) => l.Anotar("Connected " + e.IP);
        ip.OnDisconnected += (s, e) => l.Anotar("Disconnected " + e.IP);
        ip.OnAck += (s, e) => l.Anotar("Ack " + e.IP + " " + e.Comando);
        ip.OnNack += (s, e) => l.Anotar("Nack " + e.IP + " " + e.Comando);
        ip.OnTimeout += (s, e) => l.Anotar("Timeout " + e.IP + " " + e.Comando);
        // Commands are written in decimal, so 0xD0 shows up as "Data ... 208 ...".
        ip.OnData += (s, e) => l.Anotar("Data " + e.IP + " " + e.Comando + " " + Hex(e.Pacote));
        ip.OnTicket += (s, e) =>
        {
            // Acks only tickets whose second byte is 1: "ticket 1 BB" gives 00 01 BB and an ack,
            // while "ticket 0 AA" gives 00 00 AA and none.
            e.RespondeuAck = e.Pacote[1] == 1;
            l.Anotar("Ticket " + e.IP + " " + Hex(e.Pacote.Take(3).ToArray()));
        };
        Assert.True(ip.InitComm(porta));
        return ip;
    }

    [Fact]
    public void T7_ModoIP_TerminaisPeloIP()
    {
        using (var l = new Linhas())
        {
            InnerIPInterface ip = InnerIP(l, 25721);
            try
            {
                Terminal t = l.Terminal(21, 25721, "127.0.0.21");
                l.Terminal(22, 25721, "127.0.0.22");
                l.Esperar("Connected 127.0.0.21");
                l.Esperar("Connected 127.0.0.22");
                Assert.True(InnerIPInterface.Servidor.IdentificarCliente("127.0.0.21"));
                Assert.False(InnerIPInterface.Servidor.IdentificarCliente("127.0.0.99"));

                byte[] d = { 1, 2, 3 };
                Assert.True(ip.SendData("127.0.0.21", 16, ref d));
                l.Esperar("Ack 127.0.0.21 16");
                Assert.Equal(d, t.UltimosDados);
                t.Executar("resposta nack");
                Assert.True(ip.SendData("127.0.0.21", 17, ref d, 0));
                l.Esperar("Nack 127.0.0.21 17");

                t.Executar("data 0102");
                t.Executar("data 0304");
                Assert.True(ip.ReceiveData("127.0.0.21", 0xD0, 4));
                l.Esperar("Data 127.0.0.21 208 01020304");

                Assert.True(ip.SendResponse("127.0.0.21", 0x41));
                l.Esperar("[21] <- resposta 41E6");

                t.Executar("ticket 0 AA");
                l.Esperar("Ticket 127.0.0.21 0000AA");
                t.Executar("ticket 1 BB");
                l.Esperar("Ticket 127.0.0.21 0001BB");
                l.Esperar("[21] <- resposta 06E6");
                t.Executar("ticket 10 CC");
                l.Esperar("Ticket 127.0.0.21 0100CC");
                l.Esperar("[21] <- resposta 06E6");
                // The two waits above took both 06E6 lines away, so seeing another one here would
                // mean ticket 0 was acked too.
                Assert.False(l.Viu("[21] <- resposta 06E6"));
                byte[] bilhete = null;
                // Ticket 0, never acked, can still be read; its first three bytes are 00 00 AA.
                Assert.True(ip.ReceiveDataNoResponse("127.0.0.21", 0xCC, ref bilhete, 0));
                Assert.Equal("0000AA", Hex(bilhete).Substring(0, 6));

                Assert.True(ip.RemoverConexao("127.0.0.22"));
                l.Esperar("Disconnected 127.0.0.22");
                Assert.False(ip.SendData("127.0.0.22", 18, ref d));
                // Disconnected was taken off by the wait above, so this checks the event came
                // once, not again on the refused send.
                Assert.False(l.Viu("Disconnected 127.0.0.22"), "Disconnected de novo");
                l.Esperar("Connected 127.0.0.22");
                Assert.True(ip.SendData("127.0.0.22", 18, ref d));
                l.Esperar("Ack 127.0.0.22 18");
            }
            finally
            {
                // Both terminals get a Disconnected event once the listener is finished.
                Assert.True(ip.FinishComm());
            }
            l.Esperar("Disconnected 127.0.0.21");
            l.Esperar("Disconnected 127.0.0.22");
        }
    }

    [Fact]
    public void ModoIP_SemRespostaDaTimeoutNoEnvioSeguinteELiberaOTerminal()
    {
        using (var l = new Linhas())
        {
            InnerIPInterface ip = InnerIP(l, 25722);
            try
            {
                Terminal t = l.Terminal(23, 25722, "127.0.0.23");
                l.Esperar("Connected 127.0.0.23");
                t.Executar("resposta nada");
                byte[] d = { 1 };
                Assert.True(ip.SendData("127.0.0.23", 21, ref d));
                Thread.Sleep(1700);
                Assert.False(ip.SendData("127.0.0.23", 22, ref d));
                l.Esperar("Timeout 127.0.0.23 21");
                t.Executar("resposta ack");
                Assert.True(ip.SendData("127.0.0.23", 23, ref d));
                l.Esperar("Ack 127.0.0.23 23");
            }
            finally
            {
                ip.FinishComm();
            }
        }
    }

    [Fact]
    public void ModoIP_FinishCommEsqueceOsTerminaisEDeixaOsDoModoNumero()
    {
        using (var l = new Linhas())
        {
            // A number-mode interface on its own port shows that FinishComm in IP mode drops only
            // the IP-mode terminals.
            var numero = new InnerInterface();
            numero.OnConnected += (s, e) => l.Anotar("Connected " + e.NumeroInner);
            Assert.True(numero.InitComm(25724));
            InnerIPInterface ip = InnerIP(l, 25723);
            try
            {
                l.Terminal(24, 25723, "127.0.0.24");
                l.Terminal(25, 25724);
                l.Esperar("Connected 127.0.0.24");
                l.Esperar("Connected 25");
                Assert.True(ip.FinishComm());
                l.Esperar("Disconnected 127.0.0.24");
                Assert.True(numero.Conectado(25));
                // A second FinishComm still returns true; the 200 ms pause gives any second
                // Disconnected time to appear.
                Assert.True(ip.FinishComm());
                Thread.Sleep(200);
                Assert.False(l.Viu("Disconnected 127.0.0.24"));
            }
            finally
            {
                numero.FinishComm();
            }
        }
    }

    [Fact]
    public void T8_BloqueanteConfirmaBilheteLidoPrimeiroEnviaELe()
    {
        var b = new BlockingInterface();
        using (var l = new Linhas())
        {
            Assert.True(b.InitComm(25725));
            try
            {
                Terminal t = l.Terminal(26, 25725);
                Ate(() => b.Conectado(26));
                byte[] r = null;
                t.Executar("ticket 0 " + "01".PadLeft(32, '0'));
                // ReceiveData returns false until the ticket is there, so it is retried. The
                // ticket is 00 00 followed by 16 payload bytes, so the last payload byte sits at
                // hex 34.
                Ate(() => b.ReceiveData(26, 0xCC, ref r, 0));
                Assert.Equal("01", Hex(r).Substring(34, 2));
                Assert.True(b.SendResponse(26, 6));
                l.Esperar("[26] <- resposta 06E6");

                byte[] d = { 1, 2, 3 };
                Assert.True(b.SendData(26, 16, ref d));
                Assert.Equal(new byte[] { 1, 2, 3 }, t.UltimosDados);
                t.Executar("resposta nack");
                // In blocking mode a nack makes SendData itself return false, where IP mode
                // returns true and raises Nack.
                Assert.False(b.SendData(26, 17, ref d));
                t.Executar("data 0102");
                t.Executar("data 0304");
                Assert.True(b.ReceiveData(26, 0xD0, ref r, 4));
                Assert.Equal("01020304", Hex(r));

                t.Executar("ticket 10 AA");
                // Type 10 tickets are read with command 0xCF and type 0 tickets with 0xCC.
                Ate(() => b.ReceiveData(26, 0xCF, ref r, 0));
                Assert.Equal("0100AA", Hex(r));
                t.Executar("ticket 0 " + "02".PadLeft(32, '0'));
                Ate(() => b.ReceiveDataNoResponse(26, 0xCC, ref r, 0));
                Assert.Equal("02", Hex(r).Substring(34, 2));
                Assert.True(b.SendResponse(26, 6));
                l.Esperar("[26] <- resposta 06E6");
                l.Esperar("[26] <- resposta 06E6");

                // Offline tickets stay until read, through a send; read pointers 01 17 and 0C 03
                // (both "123" as decimal text) are two tickets.
                t.Executar("resposta ack");
                t.Executar("ticket 0 " + "0117".PadLeft(32, '0'));
                t.Executar("ticket 0 " + "0C03".PadLeft(32, '0'));
                t.Executar("ticket 10 BB");
                Ate(() => b.ReceiveDataNoResponse(26, 0xCF, ref r, 0));
                Assert.True(b.ReceiveData(26, 0xCC, ref r, 0));
                // Hex 32-35 are the last two payload bytes, the read pointer 01 17.
                Assert.Equal("0117", Hex(r).Substring(32, 4));
                Assert.True(b.SendData(26, 16, ref d));
                Assert.True(b.ReceiveData(26, 0xCC, ref r, 0));
                // After the send the second offline ticket, pointer 0C 03, is still waiting and
                // comes next.
                Assert.Equal("0C03", Hex(r).Substring(32, 4));
            }
            finally
            {
                Assert.True(b.FinishComm());
            }
        }
    }

    /// <summary>Polls VerificaRetorno until it has a reply for the command; gives its result.</summary>
    private static bool Retorno(AssincronaInterface a, int numero, byte comando, out byte[] pacote)
    {
        // valido says whether a reply for the command has come; ok, its result, is only kept once
        // valido is true.
        byte[] r = null;
        bool valido = false, ok = false;
        Ate(() => { ok = a.VerificaRetorno(numero, comando, ref r, ref valido); return valido; });
        pacote = r;
        return ok;
    }

    [Fact]
    public void T9_AssincronaEnviaLeEVerificaRetorno()
    {
        var a = new AssincronaInterface();
        using (var l = new Linhas())
        {
            Assert.True(a.InitComm(25726));
            try
            {
                Terminal t = l.Terminal(28, 25726);
                Ate(() => a.Conectado);
                byte[] d = { 1, 2, 3 }, r;
                Assert.True(a.SendData(28, 16, ref d));
                // The ack makes the reply true, and the nack below makes it false.
                Assert.True(Retorno(a, 28, 16, out r));
                t.Executar("resposta nack");
                Assert.True(a.SendData(28, 17, ref d));
                Assert.False(Retorno(a, 28, 17, out r));

                t.Executar("data 0102");
                t.Executar("data 0304");
                Assert.True(a.ReceiveData(28, 0xD0, 4));
                Assert.True(Retorno(a, 28, 0xD0, out r));
                Assert.Equal("01020304", Hex(r));

                t.Executar("ticket 10 AA");
                Ate(() => a.ReceiveData(28, 0xCF, ref r, 0));
                Assert.Equal("0100AA", Hex(r));
            }
            finally
            {
                Assert.True(a.FinishComm());
            }
        }
    }

    /// <summary>
    /// The paths are the code's own strings: on Windows C:\Temp and LocalLog\date; under Mono (no
    /// MONO_IOMAP) names with backslashes in them, the error logs in the current folder.
    /// </summary>
    [Fact]
    public void T10_LogDoSocketEDeErrosQuandoLigados()
    {
        // A fresh temporary folder becomes the current directory, so error logs written there are
        // removed with it.
        string pasta = Path.Combine(Path.GetTempPath(), "modos-" + Guid.NewGuid().ToString("N"));
        string atual = Directory.GetCurrentDirectory();
        Configuracoes c = Equipamento.getInstanceConfiguracao();
        Directory.CreateDirectory(pasta);
        Directory.SetCurrentDirectory(pasta);
        // The configuration object is shared, so logging is switched off again in finally.
        c.IsGravarLog = c.IsGravarLogErro = true;
        c.LocalLog = Path.Combine(pasta, "logs");
        using (var l = new Linhas())
        {
            InnerIPInterface ip = InnerIP(l, 25729);
            try
            {
                l.Terminal(29, 25729, "127.0.0.29");
                l.Esperar("Connected 127.0.0.29");
                byte[] d = { 1, 2, 3 };
                Assert.True(ip.SendData("127.0.0.29", 16, ref d));
                l.Esperar("Ack 127.0.0.29 16");
                Assert.False(ip.SendData("127.0.0.99", 16, ref d));

                // The path is built with the same backslash concatenation the logging code uses:
                // the date folder yyyyMMdd, a doubled backslash, and the IP with dots replaced by
                // underscores.
                string socket = c.LocalLog + "\\" + DateTime.Now.ToString("yyyyMMdd") + "\\\\Log_Inner_127_0_0_29.txt";
                // The logged reply bytes 06-06-00-10-00 carry command 0x10, the 16 just sent.
                Assert.Contains("|127_0_0_29|R|5|06-06-00-10-00", File.ReadAllText(socket));
                Assert.Contains("127.0.0.99", File.ReadAllText(@"C:\Temp\logErros.txt"));
            }
            finally
            {
                ip.FinishComm();
                // Logging and the log folder are reset and the working directory restored before
                // the folder is deleted, so later tests in the collection write no logs.
                c.IsGravarLog = c.IsGravarLogErro = false;
                c.LocalLog = null;
                Directory.SetCurrentDirectory(atual);
                Directory.Delete(pasta, true);
            }
        }
    }
}

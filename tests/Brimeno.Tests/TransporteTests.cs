/*
 * Tests the InnerInterface host in number mode over TCP on 127.0.0.1. Each test builds a Host on
 * its own port, connects Terminal objects that identify by number, and drives them with text
 * commands through Executar. It then checks the library's return values and the events and
 * terminal lines that Host records as text. Host hooks every event before InitComm, and in Dispose
 * it closes its terminals before FinishComm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Brimeno.Inner.Comunicacao;
using Brimeno.Inner.Interface;
using Stubs;
using Xunit;

[CollectionDefinition("Transporte", DisableParallelization = true)]
public class ColecaoTransporte { }

// Jobs T1-T6 and T10 (defaults): InnerInterface, number mode, against the terminal stand-in
// (stubs/Terminal) on 127.0.0.1. The library's listener and terminal table are static, so this
// class runs alone, one test at a time, each on its own port.
[Collection("Transporte")]
public class TransporteTests
{
    /// <summary>
    /// One InnerInterface listening on a port, with its events and the stand-ins' lines kept as
    /// text ("Connected 7", "[7] -> 0606001000") for Esperar to find.
    /// </summary>
    private class Host : Esperas, IDisposable
    {
        /// <summary>
        /// Hooked up in the constructor before InitComm, so no event raised after the listener
        /// starts is missed.
        /// </summary>
        public readonly InnerInterface Inner = new InnerInterface();
        /// <summary>
        /// Read inside the OnTicket handler and copied to RespondeuAck. While it is false, tickets
        /// are recorded but not answered, as T5 checks.
        /// </summary>
        public bool ConfirmarBilhetes;
        private readonly int porta;
        private readonly List<Terminal> terminais = new List<Terminal>();

        public Host(int porta)
        {
            this.porta = porta;
            Inner.OnConnected += (s, e) => Anotar("Connected " + e.NumeroInner);
            Inner.OnDisconnected += (s, e) => Anotar("Disconnected " + e.NumeroInner);
            Inner.OnAck += (s, e) => Anotar("Ack " + e.NumeroInner + " " + e.Comando);
            Inner.OnNack += (s, e) => Anotar("Nack " + e.NumeroInner + " " + e.Comando);
            Inner.OnTimeout += (s, e) => Anotar("Timeout " + e.NumeroInner + " " + e.Comando);
            // The packet is logged as hex, for example { 1, 2, 3 } becomes "Data n cmd 010203", so
            // tests can match payloads as plain text.
            Inner.OnData += (s, e) => Anotar("Data " + e.NumeroInner + " " + e.Comando + " " + Hex(e.Pacote));
            Inner.OnTicket += (s, e) =>
            {
                e.RespondeuAck = ConfirmarBilhetes;
                Anotar("Ticket " + e.NumeroInner + " " + Hex(e.Pacote));
            };
            // InitComm has to succeed, or the test fails at construction. A port other than 3570
            // goes through the overload that takes a port.
            Assert.True(porta == 3570 ? Inner.InitComm() : Inner.InitComm(porta)); // 3570: the default
        }

        public Terminal Terminal(int numero)
        {
            var t = new Terminal(numero, porta);
            // Subscribed before Conectar, so the terminal's first lines are already recorded.
            t.Escreveu += l => Anotar("[" + numero + "] " + l);
            terminais.Add(t);
            t.Conectar();
            // Returns only once the host has reported the identification, so callers can send to
            // this number at once.
            Esperar("Connected " + numero);
            return t;
        }

        public void Dispose()
        {
            // Terminals close before FinishComm. T1 also calls FinishComm itself, so Dispose must
            // tolerate that.
            foreach (Terminal t in terminais) t.Fechar();
            Inner.FinishComm();
        }
    }

    private static string Hex(byte[] b)
    {
        // BitConverter gives "01-02-03"; removing the dashes gives "010203", the form the expected
        // strings use.
        return BitConverter.ToString(b).Replace("-", "");
    }

    [Fact]
    public void T1_IdentificaPeloNumeroEFinishCommDesconecta()
    {
        using (var h = new Host(3570))
        {
            h.Terminal(7);
            Assert.True(h.Inner.Conectado(7));
            Assert.False(h.Inner.Conectado(8));
            Assert.True(h.Inner.FinishComm());
            h.Esperar("Disconnected 7");
        }
    }

    [Fact]
    public void T2_EnviaComandoEOutroDeMaisDe500BytesEmPedacos()
    {
        using (var h = new Host(25712))
        {
            Terminal t = h.Terminal(2);
            byte[] curto = { 1, 2, 3 };
            Assert.True(h.Inner.SendData(2, 16, ref curto));
            h.Esperar("Ack 2 16");
            // UltimosDados is what the terminal received, so this compares the bytes end to end.
            Assert.Equal(curto, t.UltimosDados);

            // 1200 bytes, each (i * 7) truncated to a byte. For example, i = 37 gives 259, which
            // wraps to 3, so the pattern does not repeat every 256 bytes.
            byte[] longo = Enumerable.Range(0, 1200).Select(i => (byte)(i * 7)).ToArray();
            Assert.True(h.Inner.SendData(2, 17, ref longo, 0));
            // The test waits for this terminal line twice before the Ack for command 17.
            h.Esperar("[2] -> 00070106000000");
            h.Esperar("[2] -> 00070106000000");
            h.Esperar("Ack 2 17");
            Assert.Equal(longo, t.UltimosDados);
        }
    }

    [Fact]
    public void T3_LeituraRemontadaDeDoisQuadrosEComDadosNoPedido()
    {
        using (var h = new Host(25713))
        {
            Terminal t = h.Terminal(3);
            t.Executar("data 0102");
            t.Executar("data 030405");
            // Two queued frames, 0102 and 030405, are read back as one 5-byte payload. 0xD0 shows
            // up as 208 in the event.
            Assert.True(h.Inner.ReceiveData(3, 0xD0, 5));
            h.Esperar("Data 3 208 0102030405");

            t.Executar("data AABB");
            // The overload with a byte array sends it along with the read request, and the
            // terminal records it in UltimosDados. 0xD1 is 209.
            Assert.True(h.Inner.ReceiveData(3, 0xD1, 2, new byte[] { 9, 8, 7 }));
            h.Esperar("Data 3 209 AABB");
            Assert.Equal(new byte[] { 9, 8, 7 }, t.UltimosDados);
        }
    }

    [Fact]
    public void T4_SendResponseChegaAoTerminal()
    {
        using (var h = new Host(25714))
        {
            h.Terminal(4);
            Assert.True(h.Inner.SendResponse(4, 0x41));
            h.Esperar("[4] <- resposta 41E6");
        }
    }

    [Fact]
    public void T5_BilhetesSoConfirmadosQuandoOHandlerPedeEGuardadosParaLeitura()
    {
        using (var h = new Host(25715))
        {
            Terminal t = h.Terminal(5);
            t.Executar("ticket 0 AA");
            // "0000AA" plus 42 zeros is 48 hex digits, so the ticket packet is 24 bytes.
            h.Esperar("Ticket 5 0000AA" + new string('0', 42));
            // The pause gives any unwanted reply time to arrive before the negative check.
            Thread.Sleep(300);
            Assert.False(h.Viu("[5] <- resposta 06E6"));

            h.ConfirmarBilhetes = true;
            foreach (string tipo in new[] { "1", "10", "11" })
            {
                t.Executar("ticket " + tipo + " BB");
                // With ConfirmarBilhetes set, each of the three ticket types must get the same
                // reply line.
                h.Esperar("[5] <- resposta 06E6");
            }
            h.Esperar("Ticket 5 0001BB" + new string('0', 42));
            h.Esperar("Ticket 5 0100BB");
            h.Esperar("Ticket 5 0101BB");

            byte[] bilhete = null;
            // bilhete starts as null and is filled by the call. 0xCF returns exactly the 3 bytes
            // 01 00 BB.
            Assert.True(h.Inner.ReceiveDataNoResponse(5, 0xCF, ref bilhete, 0));
            Assert.Equal("0100BB", Hex(bilhete));
            Assert.True(h.Inner.ReceiveDataNoResponse(5, 0xCC, ref bilhete, 0));
            // Only the first 6 hex digits are checked for the 0xCC read.
            Assert.Equal("0000AA", Hex(bilhete).Substring(0, 6));
        }
    }

    [Fact]
    public void T6_RemoverConexaoDerrubaSoAqueleTerminalQueVoltaEOQueFechaDesconecta()
    {
        using (var h = new Host(25716))
        {
            h.Terminal(6);
            Terminal outro = h.Terminal(16);
            // Only terminal 6 is dropped; terminal 16 must remain connected.
            Assert.True(h.Inner.RemoverConexao(6));
            h.Esperar("Disconnected 6");
            Assert.True(h.Inner.Conectado(16));

            // Terminal 6 connects again without any action from the test, and commands to it work
            // afterwards.
            h.Esperar("Connected 6");
            byte[] d = { 5 };
            Assert.True(h.Inner.SendData(6, 18, ref d));
            h.Esperar("Ack 6 18");

            outro.Fechar();
            h.Esperar("Disconnected 16");
            // Closing terminal 16 must not be reported as a disconnect of 6.
            Assert.False(h.Viu("Disconnected 6"));
        }
    }

    [Fact]
    public void Nack_ComandoRecusadoELiberaOProximo()
    {
        using (var h = new Host(25717))
        {
            Terminal t = h.Terminal(17);
            // The terminal is switched to refuse commands, so command 19 gets a Nack event.
            t.Executar("resposta nack");
            byte[] d = { 1 };
            Assert.True(h.Inner.SendData(17, 19, ref d));
            h.Esperar("Nack 17 19");
            t.Executar("resposta ack");
            Assert.True(h.Inner.SendData(17, 20, ref d));
            h.Esperar("Ack 17 20");

            // A read with no frame queued is refused; the next command goes at once.
            Assert.True(h.Inner.ReceiveData(17, 0xD1, 4));
            h.Esperar("Nack 17 209");
            // The short pause lets the refused read settle before the next command is sent.
            Thread.Sleep(100);
            Assert.True(h.Inner.SendData(17, 16, ref d));
            h.Esperar("Ack 17 16");
        }
    }

    [Fact]
    public void RespostaCujoFimChegaEmMenosDe5Bytes()
    {
        using (var h = new Host(25711))
        {
            Terminal t = h.Terminal(11);
            // The terminal stops answering on its own. The test writes the raw answer bytes itself
            // in pieces, with 200 ms pauses so the pieces arrive apart.
            t.Executar("resposta nada");
            byte[] d = { 1 };
            Assert.True(h.Inner.SendData(11, 16, ref d));
            t.Executar("bytes 060600");
            Thread.Sleep(200);
            t.Executar("bytes 1000");
            h.Esperar("Ack 11 16");

            t.Executar("bytes 00080AE60001");
            Thread.Sleep(200);
            t.Executar("bytes 00AA");
            // A ticket split across two writes must still be put back together into one event.
            h.Esperar("Ticket 11 0100AA");

            Assert.True(h.Inner.SendData(11, 17, ref d));
            // These two writes carry both the response to command 17 and a ticket, split at a
            // different point than before.
            t.Executar("bytes 060600110000");
            Thread.Sleep(200);
            t.Executar("bytes 080AE6000100BB");
            h.Esperar("Ack 11 17");
            h.Esperar("Ticket 11 0100BB");
        }
    }

    [Fact]
    public void Timeout_ComandoSemRespostaNoEnvioSeguinte()
    {
        using (var h = new Host(25718))
        {
            Terminal t = h.Terminal(18);
            t.Executar("resposta nada");
            byte[] d = { 1 };
            Assert.True(h.Inner.SendData(18, 21, ref d));
            // The pause outlasts the wait for an answer to command 21. The next send is then
            // refused, and a Timeout for 21 is raised.
            Thread.Sleep(1700);
            Assert.False(h.Inner.SendData(18, 22, ref d));
            h.Esperar("Timeout 18 21");
            t.Executar("resposta ack");
            Assert.True(h.Inner.SendData(18, 23, ref d));
            h.Esperar("Ack 18 23");
        }
    }

    [Fact]
    public void SocketNaoIdentificadoEFechadoSemAfetarOTerminalQueSeIdentificouDepois()
    {
        // A raw client that connects and never identifies itself.
        using (var h = new Host(25719))
        using (var mudo = new TcpClient("127.0.0.1", 25719))
        {
            Thread.Sleep(200);
            h.Terminal(19);
            mudo.ReceiveTimeout = 15000;
            var buf = new byte[64];
            // The host sends this unidentified socket exactly 5 bytes.
            Assert.Equal(5, mudo.GetStream().Read(buf, 0, buf.Length));
            try
            {
                // The host must close the socket afterwards. This shows up either as a zero-length
                // read or as a reset, which the catch below accepts.
                Assert.Equal(0, mudo.GetStream().Read(buf, 0, buf.Length));
            }
            catch (IOException e)
            {
                Assert.Equal(SocketError.ConnectionReset, ((SocketException)e.InnerException).SocketErrorCode);
            }
            Thread.Sleep(300);
            Assert.True(h.Inner.Conectado(19));
            Assert.False(h.Viu("Disconnected 19"));
        }
    }

    [Fact]
    public void T10_PadroesSemChaveNoRegistro()
    {
        Assert.Equal(4, new InnerInterface().TimeoutDelay);
        Configuracoes c = Equipamento.getInstanceConfiguracao();
        // Compared as one object array, so a single assertion checks all four defaults: TryCount
        // 1000, TimeOut216 5, and both log flags off.
        Assert.Equal(new object[] { 1000, 5, false, false }, new object[] { c.TryCount, c.TimeOut216, c.IsGravarLog, c.IsGravarLogErro });
    }
}

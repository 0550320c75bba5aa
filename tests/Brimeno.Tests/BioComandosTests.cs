using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Enumeradores;
using Brimeno.Inner.Interface;
using Stubs;
using Xunit;

[CollectionDefinition("BioComandos", DisableParallelization = true)]
public class ColecaoBioComandos { }

// Jobs M1 (upkeep), M11-M15 through InterfaceBio and its .NET events, against the terminal
// stand-in with a Nitgen fingerprint module (stubs/Terminal). The state machine and the listener
// are static, so this class runs alone, one test at a time, each on its own port (266xx, below the ephemeral range) with its
// own terminal numbers (80-89); every wait is bounded.
[Collection("BioComandos")]
public class BioComandosTests
{
    /// <summary>
    /// InterfaceBio on a port (its own or, online, the caller's InnerInterface) with the events
    /// kept as text lines ("OK 80 20"), and stand-in terminals whose lines go there too.
    /// </summary>
    private class Bio : Esperas, IDisposable
    {
        public readonly InterfaceBio Interface = new InterfaceBio();
        private readonly int porta;
        private readonly List<Terminal> terminais = new List<Terminal>();

        public Bio(int porta, int[] manter = null, InnerInterface online = null)
            : base(true, x => !x.StartsWith("[") || x.Contains("<-"))
        {
            this.porta = porta;
            var b = Interface;
            b.OnConectado += (s, e) => Anotar("Conectado " + e.NumeroInner);
            b.OnErro += (s, e) => Anotar("Erro " + e.NumeroInner + " " + e.Erro);
            b.OnEventoOK += (s, e) => Anotar("OK " + e.NumeroInner + " " + e.Comando);
            b.OnEventoData += (s, e) => Anotar("Dados " + e.NumeroInner + " " + e.Comando + " " + Hex(e.Dados));
            b.OnFinalizadoComSucesso += (s, e) => Anotar("Finalizado " + e.NumeroInner + " " + e.Resultado);
            b.OnRetornoListaUsuariosSemDigital += (s, e) => Anotar("SemDigital " + e.NumeroInner + " " + string.Join(",", e.Usuarios));
            b.OnEventoDireto += (s, e) => Anotar("Direto " + e.NumeroInner + " " + e.Comando + " " + e.Retorno.Replace("-", ""));
            b.OnModulo += (s, e) => Anotar("Modulo " + e.NumeroInner + " " + e.Modulo.Trim() + " " + e.resultado);
            b.OnIncluirUsuario += (s, e) => Anotar("Incluir " + e.NumeroInner + " " + e.Retorno + " " + e.Cartao);
            b.OnVerificacao += (s, e) => Anotar("Verificacao " + e.NumeroInner + " " + e.Resultado);
            b.OnExcluirUsuario += (s, e) => Anotar("Excluir " + e.NumeroInner + " " + e.Resposta + " " + e.Usuario);
            b.OnIdentificacao += (s, e) => Anotar("Identificacao " + e.NumeroInner + " " + e.Resposta + " " + e.Cartao);
            b.OnQuantidade += (s, e) => Anotar("Quantidade " + e.NumeroInner + " " + e.Quantidade);
            b.OnTemplateUsuario += (s, e) => Anotar("Registro " + e.NumeroInner + " " + e.Resposta + " " + e.Usuario);
            if (online != null)
            {
                Assert.True(online.InitComm(porta));
                b.AtivarInterfaceBio(ref online);
            }
            else
                Assert.True(manter == null ? b.Conectar(porta) : b.ConectarCManter(porta, ref manter));
            b.ValidarObjBiometrico(6, 0, false);
        }

        public Terminal Terminal(int n, ModuloBio.Familia familia = ModuloBio.Familia.Nitgen)
        {
            var t = new Terminal(n, porta) { Modulo = new ModuloBio(familia) };
            t.Escreveu += l => Anotar("[" + n + "] " + l);
            terminais.Add(t);
            t.Conectar();
            Esperar("Conectado " + n);
            return t;
        }

        public void Dispose()
        {
            Interface.Desconectar();
            foreach (Terminal t in terminais) t.Fechar();
            // The machine's thread clears its list as it ends; the next test must not meet it.
            for (int i = 0; i < 500 && Maquina.getInstance().ListInner.Count > 0; i++) Thread.Sleep(10);
            Thread.Sleep(100);
        }
    }

    private static string Hex(byte[] b)
    {
        return BitConverter.ToString(b ?? new byte[0]).Replace("-", "");
    }

    [Fact]
    public void M13_ComandoComESemDadosELeituraDeDados()
    {
        using (var s = new Bio(26600))
        {
            Terminal t = s.Terminal(80);
            s.Interface.EnviarComando(80, 20);
            s.Esperar("OK 80 20");
            byte[] dados = { 1, 2, 3 };
            s.Interface.EnviarComando(80, 21, ref dados);
            s.Esperar("OK 80 21");
            Assert.Equal(dados, t.UltimosDados);
            t.Executar("data 0A0B0C");
            s.Interface.SolicitarDados(80, 0xD5, 3);
            Assert.Equal("Dados 80 213 0A0B0C", s.Esperar("Dados 80"));
            // Nothing to read: the terminal answers NACK, and the error comes.
            s.Interface.SolicitarDados(80, 0xD6, 3);
            s.Esperar("Erro 80 6");
        }
    }

    [Fact]
    public void M11_ListaSemDigitalDeCadaTipoVaiEVolta()
    {
        using (var s = new Bio(26601))
        {
            s.Terminal(81);
            var tipos = new[] { TipoUsuariosSemDigital.Bio250, TipoUsuariosSemDigital.Bio500, TipoUsuariosSemDigital.Bio1000, TipoUsuariosSemDigital.BioVariavel };
            for (int i = 0; i < tipos.Length; i++)
            {
                string[] cartoes = { "1002003", "45", (9900 + i).ToString() + "0099" };
                int digitos = tipos[i] == TipoUsuariosSemDigital.BioVariavel ? 16 : 10;
                s.Interface.EnviarListaUsuariosSemDigital(81, ref cartoes, digitos, tipos[i]);
                s.Esperar("[81] <- comando " + (tipos[i] == TipoUsuariosSemDigital.Bio250 ? "7D" : "81"), 10);
                s.Esperar("Finalizado 81 1", 10);
                s.Interface.SolicitarListaUsuariosSemDigital(81, digitos, tipos[i]);
                Assert.Equal("SemDigital 81 " + string.Join(",", cartoes), s.Esperar("SemDigital 81", 10));
            }
            // The job ended offline without closing the port: the terminal is still there.
            s.Interface.EnviarComando(81, 20);
            s.Esperar("OK 81 20");
        }
    }

    [Fact]
    public void M12_AjustesDeCadaModuloChegamAoTerminal()
    {
        using (var s = new Bio(26602))
        {
            Terminal t = s.Terminal(82);
            // Each packet goes out as built (layout marker first), Nitgen as 133, the others as 132;
            // the caller's array is left as it was.
            s.Interface.EnviarAjustesBiometricosNitgen(82, 1, 2, 3, 4, 5, 6, 0);
            s.Esperar("Finalizado 82 1");
            s.Esperar("[82] <- comando 85 com 16 bytes");
            Assert.Equal("0228140102281E030405320506000000", Hex(t.Modulo.Ajustes));
            s.Interface.EnviarAjustesBiometricosCama(82, 7, 8, 9);
            s.Esperar("Finalizado 82 1");
            Assert.Equal("01070809", Hex(t.Modulo.Ajustes));
            s.Interface.EnviarAjustesBiometricosSagem(82, 1, 2, 3, 4);
            s.Esperar("Finalizado 82 1");
            Assert.Equal("0201020304", Hex(t.Modulo.Ajustes));
            byte[] ajustes = { 5, 6, 7 };
            s.Interface.EnviarAjustesBiometricos(82, ajustes);
            s.Esperar("Finalizado 82 1");
            Assert.Equal("050607", Hex(t.Modulo.Ajustes));
            Assert.Equal("050607", Hex(ajustes));
        }
        // In the step-by-step test mode the settings go as request 61 and the poll reads the result.
        using (var s = new Bio(26603))
        {
            Terminal t = s.Terminal(83);
            s.Interface.DefinirTesteDireto(true);
            s.Interface.EnviarAjustesBiometricosCama(83, 7, 8, 9);
            s.Esperar("Direto 83 140 Recebeu ACK");
            s.Interface.RespostaRequisicao(83);
            Assert.StartsWith("Direto 83 240 0101", s.Esperar("Direto 83 240"));
            Assert.Equal("0107080900", Hex(t.Modulo.Ajustes.Take(5).ToArray()));
        }
    }

    [Fact]
    public void M14_TestePassoAPasso()
    {
        using (var s = new Bio(26604))
        {
            Terminal t = s.Terminal(84);
            s.Interface.DefinirTesteDireto(false);
            byte[] t1 = Enumerable.Range(0, 404).Select(i => (byte)i).ToArray(), t2 = t1.Reverse().ToArray();
            s.Interface.InserirTemplate(84, "77", ref t1, ref t2);
            s.Esperar("Direto 84 131 Recebeu ACK");
            s.Interface.RespostaRequisicao(84);
            Assert.StartsWith("Direto 84 240 0001", s.Esperar("Direto 84 240"));

            s.Interface.ListarUsuariosCadastrados(84, RequisicaoBiometrica.ListaUsuariosCadastradosBCD);
            s.Esperar("Direto 84 140 Recebeu ACK");
            s.Interface.RespostaRequisicao(84);
            s.Esperar("Direto 84 240 000100");
            s.Interface.SolicitarLista(84);
            // One user of 8 bytes, in BCD plus one.
            Assert.StartsWith("Direto 84 222 000100080101010101010178", s.Esperar("Direto 84 222"));

            s.Interface.ReceberTemplate(84, "77");
            s.Esperar("Direto 84 140 Recebeu ACK");
            s.Interface.RespostaRequisicao(84);
            s.Esperar("Direto 84 240 0001");
            // The whole record, of the size the reply announced: both templates to their ends.
            s.Interface.ReceberUsuarioDireto(84);
            string registro = s.Esperar("Direto 84 231");
            Assert.Contains(Hex(t1.Take(16).ToArray()), registro);
            Assert.Contains(Hex(t2.Skip(388).ToArray()), registro);

            t.Executar("dedo " + Hex(t2));
            s.Interface.ReceberTemplateSensorBio(84);
            s.Esperar("Direto 84 140 Recebeu ACK");
            s.Interface.RespostaRequisicao(84);
            s.Esperar("Direto 84 240 0001");
            s.Interface.ReceberTemplateDireto(84);
            Assert.StartsWith("Direto 84 223 " + Hex(t2.Take(16).ToArray()), s.Esperar("Direto 84 223"));
        }
    }

    [Fact]
    public void M15_ModoOnlinePelaInnerInterfaceDoChamador()
    {
        var minha = new InnerInterface();
        var bilhetes = new List<string>();
        minha.OnTicket += (o, e) => { lock (bilhetes) bilhetes.Add(Hex(e.Pacote)); };
        using (var s = new Bio(26605, online: minha))
        {
            Terminal t = s.Terminal(85);
            t.Modulo.Online = true;
            // Model is polled even online, and ends the machine's run: the caller's port stays open.
            s.Interface.ModeloPlacaFim(85);
            s.Esperar("Modulo 85 NITGEN 1");
            // Online, a run ends with its job; once it has ended the caller's port is still open.
            for (int i = 0; i < 300 && Maquina.getInstance().ListInner.Count > 0; i++) Thread.Sleep(10);
            Thread.Sleep(300);
            Assert.True(minha.Conectado(85));
            Assert.Equal(0, s.Contar("[85] desconectado"));
            // These requests are answered by tickets (first byte 13).
            byte[] t1 = Enumerable.Range(0, 404).Select(i => (byte)(i * 3)).ToArray(), t2 = new byte[0];
            s.Interface.InserirTemplate(85, "31", ref t1, ref t2);
            s.Esperar("Incluir 85 1 31");
            t.Executar("dedo " + Hex(t1));
            s.Interface.VerificarUsuarioBiometrico(85, "31");
            s.Esperar("Verificacao 85 1");
            s.Interface.IdentificarUsuarioBiometrico(85);
            Assert.Equal("Identificacao 85 1 0000000000000031", s.Esperar("Identificacao 85"));
            s.Interface.NumeroUsuarioCadastrados(85);
            Assert.Equal("Quantidade 85 1", s.Esperar("Quantidade 85"));
            s.Interface.ReceberTemplate(85, "31");
            s.Esperar("Registro 85 1 31");
            s.Interface.ExcluirTemplate(85, "31");
            s.Esperar("Excluir 85 1 31");
            lock (bilhetes) Assert.Equal(6, bilhetes.Count(b => b.StartsWith("0D")));
            Assert.True(minha.Conectado(85));

            // The old Nitgen not emulated (fw 5) first asks the module's model, always polled,
            // then the request, answered by ticket.
            s.Interface.ValidarObjBiometrico(5, 0, false);
            Terminal antiga = s.Terminal(86, ModuloBio.Familia.NaoEmulado);
            antiga.Modulo.Online = true;
            s.Interface.NumeroUsuarioCadastrados(86);
            Assert.Equal("Quantidade 86 0", s.Esperar("Quantidade 86"));
            s.Interface.InserirTemplate(86, "32", ref t1, ref t2);
            s.Esperar("Incluir 86 1 32");
            antiga.Executar("dedo " + Hex(t1));
            s.Interface.VerificarUsuarioBiometrico(86, "32");
            s.Esperar("Verificacao 86 1");
            s.Interface.ExcluirTemplate(86, "32");
            s.Esperar("Excluir 86 1 32");
        }
    }

    [Fact]
    public void M1_ManutencaoTesteEValidacaoDaConexao()
    {
        using (var s = new Bio(26606, manter: new[] { 86, 0 }))
        {
            s.Terminal(86);
            s.Terminal(87);
            // Already connected when the check starts: it ends at once, with no error 16.
            Assert.True(s.Interface.TestarInner(87));
            s.Esperar("Conectado 87");
            s.Interface.ValidarConexao(86);
            s.Esperar("Conectado 86");
            Maquina.getInstance().TempoEspera = 1;
            s.Interface.ValidarConexao(88);
            s.Esperar("Erro 88 16", 4);
            s.Terminal(88);
            // Idle for 40 s, terminal 86 gets the keep-alive (command 10).
            s.Esperar("[86] <- comando 0A", 45);
            Assert.Equal(0, s.Contar("Erro 86"));
        }
    }

    [Fact]
    public void Erro_TimeoutsContamDeNovoAposUmaResposta()
    {
        using (var s = new Bio(26607))
        {
            Terminal t = s.Terminal(89);
            // A command left unanswered gives a timeout when the next one is sent 1.5 s later; the
            // fifth in a row is an error. A reply in between starts the count over.
            Action<byte, bool> enviar = (comando, esperar) =>
            {
                s.Interface.EnviarComando(89, comando);
                s.Esperar("[89] <- comando " + comando.ToString("X2"));
                if (esperar) Thread.Sleep(1600);
            };
            t.Executar("resposta nada");
            enviar(30, true);
            enviar(31, true);
            enviar(32, true);
            t.Executar("resposta ack");
            enviar(40, false);
            s.Esperar("OK 89 40");
            t.Executar("resposta nada");
            enviar(41, true);
            enviar(42, true);
            enviar(43, false);
            Assert.Equal(0, s.Contar("Erro 89 5"));
        }
    }
}

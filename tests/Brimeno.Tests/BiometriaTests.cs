using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Enumeradores;
using Stubs;
using Xunit;
using Familia = Stubs.ModuloBio.Familia;

[CollectionDefinition("Biometria", DisableParallelization = true)]
public class ColecaoBiometria { }

// Jobs M1-M10 through InterfaceBio (IRequisicoes) and its .NET events, for every module family
// ValidarObjBiometrico(fw, tipo, light) selects, against the terminal stand-in with its fingerprint
// module (stubs/Terminal, ModuloBio). The state machine and the listener are static, so this class
// runs alone, one test at a time, each on its own port (below the ephemeral range, which a
// client socket could be holding); every wait is bounded.
[Collection("Biometria")]
public class BiometriaTests
{
    public static IEnumerable<object[]> Familias()
    {
        return Enum.GetValues(typeof(Familia)).Cast<object>().Select(f => new[] { f });
    }

    // Per family: the firmware and type that select it, and its template size.
    static readonly int[] Firmware = { 1, 4, 5, 6, 6, 6 }, TipoBio = { 0, 0, 0, 0, 1, 2 }, Tamanho = { 404, 400, 404, 404, 502, 256 };

    /// <summary>
    /// One InterfaceBio connected on a port with a terminal (number 50 + family) whose module plays
    /// the family; the events are kept as text lines ("Verificacao 53 1") for Esperar.
    /// </summary>
    private class Sessao : Esperas, IDisposable
    {
        public readonly InterfaceBio Bio = new InterfaceBio();
        public readonly int N;
        public readonly Terminal Terminal;
        public readonly ModuloBio Modulo;

        public Sessao(int porta, Familia familia, bool comModulo = true, int n = 0, bool ligar = true)
            : base(true, x => !x.StartsWith("["))
        {
            N = n > 0 ? n : 50 + (int)familia;
            Bio.OnConectado += (s, e) => Anotar("Conectado " + e.NumeroInner);
            Bio.OnErro += (s, e) => Anotar("Erro " + e.NumeroInner + " " + e.Erro + " " + e.Titulo);
            Bio.OnModulo += (s, e) => Anotar("Modulo " + e.NumeroInner + " " + e.Modulo.Trim() + " " + e.resultado);
            Bio.OnVersao += (s, e) => Anotar("Versao " + e.NumeroInner + " " + e.Versao.Trim());
            Bio.OnQuantidade += (s, e) => Anotar("Quantidade " + e.NumeroInner + " " + e.Quantidade);
            Bio.OnListaUsuarios += (s, e) => Anotar("Lista " + e.NumeroInner + " " + e.UltimaLista + " " + string.Join(",", e.Usuarios.Select(u => u.TrimStart('0'))));
            Bio.OnIncluirUsuario += (s, e) => Anotar("Incluir " + e.NumeroInner + " " + e.Retorno + " " + e.Cartao);
            Bio.OnTemplateUsuario += (s, e) => Anotar("Template " + e.NumeroInner + " " + e.Resposta + " " + e.Usuario + " " + string.Join(",", e.Template));
            Bio.OnExcluirUsuario += (s, e) => Anotar("Excluir " + e.NumeroInner + " " + e.Resposta + " " + e.Usuario);
            Bio.OnRegistrarTemplate += (s, e) => Anotar("Registrar " + e.NumeroInner + " " + e.Resultado);
            Bio.OnVerificacao += (s, e) => Anotar("Verificacao " + e.NumeroInner + " " + e.Resultado);
            Bio.OnIdentificacao += (s, e) => Anotar("Identificacao " + e.NumeroInner + " " + e.Resposta + " " + e.Cartao);
            Bio.OnMatchTemplate += (s, e) => Anotar("Match " + e.NumeroInner + " " + e.Resultado);
            Bio.OnTemplateSensor += (s, e) => Anotar("Sensor " + e.NumeroInner + " " + e.Resposta + " " + Hex(e.Template));
            Bio.OnConfiguracao += (s, e) => Anotar("Configuracao " + e.NumeroInner + " " + e.Resultado);
            Assert.True(Bio.Conectar(porta));
            Modulo = comModulo ? new ModuloBio(familia) : null;
            Terminal = new Terminal(N, porta) { Modulo = Modulo };
            Terminal.Escreveu += l => Anotar("[" + N + "] " + l);
            Bio.ValidarObjBiometrico(Firmware[(int)familia], TipoBio[(int)familia], familia == Familia.Light);
            if (ligar) Ligar();
        }

        public void Ligar()
        {
            Terminal.Conectar();
            Esperar("Conectado " + N);
        }

        /// <summary>Runs a request and checks the line of the event it raises, e.g. ("Excluir", "1 1234").</summary>
        public void Pedir(Action pedido, string evento, string texto)
        {
            pedido();
            Assert.Equal(evento + " " + N + " " + texto, Esperar(evento + " " + N));
        }

        public void Inserir(string cartao, byte[] t1, byte[] t2)
        {
            Pedir(() => Bio.InserirTemplate(N, cartao, ref t1, ref t2), "Incluir", "1 " + cartao);
        }

        /// <summary>Puts a finger on the stand-in's sensor, as its standard input would.</summary>
        public void Dedo(byte[] dedo)
        {
            Terminal.Executar("dedo " + Hex(dedo));
        }

        public void Dispose()
        {
            Bio.Desconectar();
            Terminal.Fechar();
            // The machine's thread clears its list as it ends; the next test must not meet it.
            for (int i = 0; i < 500 && Maquina.getInstance().ListInner.Count > 0; i++) Thread.Sleep(10);
            Thread.Sleep(100);
        }
    }

    private static string Hex(byte[] b)
    {
        return BitConverter.ToString(b).Replace("-", "").ToLower();
    }

    private static byte[] Template(Familia f, int semente)
    {
        return Enumerable.Range(0, Tamanho[(int)f]).Select(i => (byte)(i * 7 + semente)).ToArray();
    }

    // TestarInner before the terminal connects waits for it (upkeep, ConectarCManter and
    // ValidarConexao are BioComandosTests' M1); Desconectar drops the terminal.
    [Fact]
    public void M1_ConectaEsperaOTerminalEDesconecta()
    {
        using (var s = new Sessao(26400, Familia.Nitgen, n: 60, ligar: false))
        {
            Assert.True(s.Bio.TestarInner(60));
            s.Ligar();
            s.Pedir(() => s.Bio.ModeloPlacaFim(60), "Modulo", "NITGEN 1");
            s.Bio.Desconectar();
            s.Esperar("[60] desconectado");
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M2_ModeloEVersaoDaPlaca(Familia f)
    {
        using (var s = new Sessao(26410 + (int)f, f))
        {
            s.Modulo.Versao = "5.21";
            s.Pedir(() => s.Bio.ModeloPlacaFim(s.N), "Modulo", s.Modulo.Modelo + " 1");
            s.Pedir(() => s.Bio.VersaoPlacaFim(s.N), "Versao", "5.21");
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M3_QuantidadeEListaEmPaginas(Familia f)
    {
        using (var s = new Sessao(26420 + (int)f, f))
        {
            s.Modulo.PorPagina = 2;
            foreach (string cartao in new[] { "1234", "77", "9001" }) s.Inserir(cartao, Template(f, 1), Template(f, 2));
            s.Pedir(() => s.Bio.NumeroUsuarioCadastrados(s.N), "Quantidade", "3");
            // The emulated modules list in ASCII, the others in BCD.
            s.Pedir(() => s.Bio.ListarUsuariosCadastrados(s.N, f <= Familia.Light ? RequisicaoBiometrica.ListaUsuariosCadastradosASC : RequisicaoBiometrica.ListaUsuariosCadastradosBCD), "Lista", "False 1234,77");
            Assert.Equal("Lista " + s.N + " True 9001", s.Esperar("Lista " + s.N));
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M4_M5_InsereEmHexEBytesUmOuDoisELeDeVolta(Familia f)
    {
        using (var s = new Sessao(26430 + (int)f, f))
        {
            byte[] a = Template(f, 1), b = Template(f, 2);
            s.Inserir("1234", a, b);
            s.Pedir(() => s.Bio.InserirTemplate(s.N, "77", Hex(b), ""), "Incluir", "1 77");
            s.Pedir(() => s.Bio.InserirTemplate(s.N, "88", Hex(a), Hex(b)), "Incluir", "1 88");
            byte[] nenhum = null;
            s.Pedir(() => s.Bio.InserirTemplate(s.N, "99", ref a, ref nenhum), "Incluir", "1 99");

            s.Pedir(() => s.Bio.ReceberTemplate(s.N, "1234"), "Template", "1 1234 " + Hex(a) + "," + Hex(b));
            // One template: the library repeats it as the second.
            s.Pedir(() => s.Bio.ReceberTemplate(s.N, "77"), "Template", "1 77 " + Hex(b) + "," + Hex(b));
            s.Pedir(() => s.Bio.ReceberTemplate(s.N, "88"), "Template", "1 88 " + Hex(a) + "," + Hex(b));
            s.Pedir(() => s.Bio.ReceberTemplate(s.N, "99"), "Template", "1 99 " + Hex(a) + "," + Hex(a));
            s.Pedir(() => s.Bio.ReceberTemplate(s.N, "55"), "Template", "2 55 ");
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M6_ExcluiUsuario(Familia f)
    {
        using (var s = new Sessao(26440 + (int)f, f))
        {
            s.Inserir("1234", Template(f, 1), Template(f, 2));
            s.Pedir(() => s.Bio.ExcluirTemplate(s.N, "1234"), "Excluir", "1 1234");
            s.Pedir(() => s.Bio.ExcluirTemplate(s.N, "1234"), "Excluir", "2 1234");

            // Two terminals asked one after the other: each deletes its own user.
            var outro = new Terminal(s.N + 10, 26440 + (int)f) { Modulo = new ModuloBio(f) };
            try
            {
                outro.Conectar();
                s.Esperar("Conectado " + (s.N + 10));
                s.Inserir("55", Template(f, 1), Template(f, 2));
                byte[] t1 = Template(f, 3), t2 = Template(f, 4);
                s.Bio.InserirTemplate(s.N + 10, "77", ref t1, ref t2);
                s.Esperar("Incluir " + (s.N + 10) + " 1 77");
                s.Bio.ExcluirTemplate(s.N, "55");
                s.Bio.ExcluirTemplate(s.N + 10, "77");
                Assert.Equal("Excluir " + s.N + " 1 55", s.Esperar("Excluir " + s.N));
                Assert.Equal("Excluir " + (s.N + 10) + " 1 77", s.Esperar("Excluir " + (s.N + 10)));
            }
            finally { outro.Fechar(); }
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M7_CadastraPeloLeitorODedoDoSensor(Familia f)
    {
        using (var s = new Sessao(26450 + (int)f, f))
        {
            byte[] dedo = Template(f, 5);
            s.Dedo(dedo);
            s.Pedir(() => s.Bio.RegistrarUsuarioLeitor(s.N, 2, 0, "5555"), "Registrar", "1");
            s.Bio.ReceberTemplate(s.N, "5555");
            Assert.StartsWith("Template " + s.N + " 1 5555 " + Hex(dedo), s.Esperar("Template " + s.N));
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M8_VerificaIdentificaEComparaTemplate(Familia f)
    {
        using (var s = new Sessao(26460 + (int)f, f))
        {
            byte[] a = Template(f, 1), b = Template(f, 2), outro = Template(f, 9);
            s.Inserir("1234", a, b);
            s.Dedo(b);
            s.Pedir(() => s.Bio.VerificarUsuarioBiometrico(s.N, "1234"), "Verificacao", "1");
            s.Pedir(() => s.Bio.IdentificarUsuarioBiometrico(s.N), "Identificacao", "1 0000000000001234");
            s.Pedir(() => s.Bio.VerificarUsuarioTemplate(s.N, Hex(b)), "Match", "1");
            s.Pedir(() => s.Bio.VerificarUsuarioTemplate(s.N, Hex(a)), "Match", "2");

            s.Dedo(outro);
            s.Pedir(() => s.Bio.VerificarUsuarioBiometrico(s.N, "1234"), "Verificacao", "2");
            s.Bio.IdentificarUsuarioBiometrico(s.N);
            Assert.StartsWith("Identificacao " + s.N + " 2", s.Esperar("Identificacao " + s.N));
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M9_TemplateDoSensorUmaVez(Familia f)
    {
        using (var s = new Sessao(26470 + (int)f, f))
        {
            byte[] dedo = Template(f, 3);
            s.Dedo(dedo);
            s.Pedir(() => s.Bio.ReceberTemplateSensorBio(s.N), "Sensor", "1 " + Hex(dedo));
            Thread.Sleep(300);
            Assert.False(s.Viu("Sensor " + s.N));
        }
    }

    [Theory, MemberData(nameof(Familias))]
    public void M10_ConfiguraIdentificacaoEVerificacao(Familia f)
    {
        using (var s = new Sessao(26480 + (int)f, f))
        {
            s.Pedir(() => s.Bio.ConfigurarIdentificacaoVerificacao(s.N, 0, 1), "Configuracao", "1");
            Assert.Equal(new byte[] { 0, 1 }, new[] { s.Modulo.Identificacao, s.Modulo.Verificacao });
        }
    }

    // ValidarObjBiometrico takes effect on a terminal that already ran a job; an unsupported choice
    // (firmware below 6 with type 1) reports BIOMETRIA_NAO_SUPORTADA (0) or, for an insert, error 9.
    [Fact]
    public void Escolha_DaFamiliaValeParaOProximoPedidoENaoSuportadaDaErro()
    {
        using (var s = new Sessao(26490, Familia.Nitgen))
        {
            s.Pedir(() => s.Bio.ModeloPlacaFim(s.N), "Modulo", "NITGEN 1");
            s.Bio.ValidarObjBiometrico(5, 1, false);
            s.Pedir(() => s.Bio.ModeloPlacaFim(s.N), "Modulo", " 0");
            s.Bio.InserirTemplate(s.N, "1", "00", "");
            s.Esperar("Erro " + s.N + " 9");
            s.Bio.ValidarObjBiometrico(6, 0, false);
            s.Pedir(() => s.Bio.ModeloPlacaFim(s.N), "Modulo", "NITGEN 1");
        }
    }

    // An old Nitgen whose model code is not in the library's table counts as not light: the model
    // request ends, and so does the next.
    [Fact]
    public void ModeloDesconhecido_ContaComoNaoLightEOPedidoSeguinteCorre()
    {
        using (var s = new Sessao(26493, Familia.Emulado))
        {
            s.Modulo.Modelo = "7";
            s.Pedir(() => s.Bio.ModeloPlacaFim(s.N), "Modulo", "7 1");
            s.Pedir(() => s.Bio.NumeroUsuarioCadastrados(s.N), "Quantidade", "0");
        }
    }

    // No reply: a module with no finger on its sensor answers "not ready" until the library gives
    // up (error 1, 7 s for Nitgen); a terminal without a module refuses the poll (error 6).
    [Fact]
    public void Erros_SemRespostaDoModuloETerminalSemModulo()
    {
        using (var s = new Sessao(26491, Familia.Nitgen))
        {
            s.Bio.VerificarUsuarioBiometrico(s.N, "1234");
            s.Esperar("Erro " + s.N + " 1 Não recebeu a resposta da requisição.", 12);
        }
        using (var s = new Sessao(26492, Familia.Cama, comModulo: false))
        {
            s.Bio.NumeroUsuarioCadastrados(s.N);
            s.Esperar("Erro " + s.N + " 6");
        }
        // A list page cut short (2 bytes announced and sent) ends the list with error 13.
        using (var s = new Sessao(26494, Familia.Nitgen, comModulo: false))
        {
            s.Terminal.Executar("data 000100000002000000000000000000000000");
            s.Terminal.Executar("data 0001");
            s.Bio.ListarUsuariosCadastrados(s.N, RequisicaoBiometrica.ListaUsuariosCadastradosBCD);
            s.Esperar("Erro " + s.N + " 13");
        }
    }
}

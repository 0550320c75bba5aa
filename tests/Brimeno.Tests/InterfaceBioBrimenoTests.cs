using System;
using System.Linq;
using System.Text;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;
using Xunit;
using T = Brimeno.ComunicacaoBio.Enumeradores.TypeComunicacaoBio;

[CollectionDefinition("InterfaceBioBrimeno", DisableParallelization = true)]
public class ColecaoInterfaceBioBrimeno { }

// Job M16: each case builds a request and parses a reply with InterfaceBioBrimeno (no I/O) and sets
// them against InterfaceBio's own path for the same family: the handler it picks from the firmware
// (EquipamentoInner.objeto), the Requisicao class EnviarRequisicao sends, and the event its reply
// handler raises. InterfaceBio raises through one shared instance, so this class runs on its own.
[Collection("InterfaceBioBrimeno")]
public class InterfaceBioBrimenoTests
{
    private readonly InterfaceBioBrimeno brimeno = new InterfaceBioBrimeno();
    private readonly InterfaceBio interfaceBio = new InterfaceBio();
    private EventArgs evento;

    private delegate byte[] Montar(ref byte comando);

    public static readonly TheoryData<T> Familias = new TheoryData<T>
    {
        T.ModeloEmuladoLight, T.ModeloEmulado, T.ModeloNaoEmulado, T.ModeloNitgen, T.ModeloCama, T.ModeloCamaDireto, T.ModeloSagem
    };

    public InterfaceBioBrimenoTests()
    {
        interfaceBio.OnErro += (s, e) => evento = e;
        interfaceBio.OnModulo += (s, e) => evento = e;
        interfaceBio.OnQuantidade += (s, e) => evento = e;
        interfaceBio.OnRegistrarTemplate += (s, e) => evento = e;
        interfaceBio.OnVerificacao += (s, e) => evento = e;
        interfaceBio.OnIdentificacao += (s, e) => evento = e;
        interfaceBio.OnConfiguracao += (s, e) => evento = e;
        interfaceBio.OnTemplateUsuario += (s, e) => evento = e;
        interfaceBio.OnTemplateSensor += (s, e) => evento = e;
        interfaceBio.OnExcluirUsuario += (s, e) => evento = e;
        interfaceBio.OnIncluirUsuario += (s, e) => evento = e;
    }

    // The handler InterfaceBio uses after ValidarObjBiometrico(firmware, tipo, light): key
    // firmware + (firmware < 4 ? 0 : 1) + tipo; the direct Cama test (DefinirTesteDireto(true)) makes
    // a BiometriaCama.
    private static Biometria Bio(T tipo)
    {
        if (tipo == T.ModeloCamaDireto)
            return new BiometriaCama();
        var inner = new EquipamentoInner();
        inner.CarregarObjetoBioMetrico(tipo == T.ModeloEmuladoLight);
        Biometria bio = inner.objeto[tipo <= T.ModeloEmulado ? "410" : tipo == T.ModeloNaoEmulado ? "510"
            : tipo == T.ModeloNitgen ? "610" : tipo == T.ModeloCama ? "611" : "612"];
        bio.Inicializar();
        return bio;
    }

    // EnviarRequisicao sends requisicao.GerarRequisicao(bio) with bio.ComandoRequisicao().
    private static Biometria Pedido(Biometria bio, AbstractRequisicao requisicao, Montar montar)
    {
        byte comando = 0;
        byte[] pacote = montar(ref comando);
        Assert.Equal(requisicao.GerarRequisicao(bio), pacote);
        Assert.Equal(bio.ComandoRequisicao(), comando);
        return bio;
    }

    // A reply as SolicitarResposta reads it: TamanhoRequisicao() bytes, the status at 0 on the old
    // Nitgen and at 1 on the others, the data right after it.
    private static byte[] Resposta(Biometria bio, byte status, params byte[] dados)
    {
        byte[] pacote = new byte[bio.TamanhoRequisicao()];
        int posicao = bio is BiometriaNitgenAntiga ? 0 : 1;
        pacote[posicao] = status;
        dados.CopyTo(pacote, posicao + 1);
        return pacote;
    }

    // What TratarResposta does with the reply: the pending request's handler.
    private EquipamentoInner Tratar(Biometria bio, AbstractRequisicao requisicao, byte[] pacote)
    {
        evento = null;
        var inner = new EquipamentoInner { Numero = 1, biometria = bio, requisicao = requisicao, Pacote = pacote };
        requisicao.TratarRespostaRequisicao(inner);
        return inner;
    }

    // A template of the size each layout copies: 400 (light), 404 (Nitgen), 502 (Cama), 256 (Sagem).
    private static byte[] Template(T tipo, int semente)
    {
        int tamanho = tipo == T.ModeloEmuladoLight ? 400 : tipo <= T.ModeloNitgen ? 404 : tipo == T.ModeloSagem ? 256 : 502;
        return Enumerable.Range(0, tamanho).Select(i => (byte)(i * semente + 1)).ToArray();
    }

    private static string Hex(byte[] bytes)
    {
        return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
    }

    [Theory, MemberData(nameof(Familias))]
    public void ModeloDaPlaca(T tipo)
    {
        var modelo = new ModeloBio();
        Biometria bio = Pedido(Bio(tipo), modelo, (ref byte c) => brimeno.MontarRequisicao(tipo, modelo.Tipo, ref c));
        byte comando = 0;
        short tamanho = 0;
        brimeno.MontarSolicitacaoResposta(tipo, ref comando, ref tamanho);
        Assert.Equal(bio.ComandoResposta, comando);
        Assert.Equal(bio.TamanhoRequisicao(), tamanho);

        byte[] pacote = Resposta(bio, 1, Encoding.ASCII.GetBytes("83 FIM5060 LIGHT"));
        Tratar(bio, modelo, pacote);
        Assert.Equal(((EventoModulo)evento).Modulo, brimeno.TratarRespostaModeloPlaca(tipo, ref pacote));
    }

    [Theory, MemberData(nameof(Familias))]
    public void VersaoDaPlaca(T tipo)
    {
        var versao = new VersaoPlacaBio();
        Biometria bio = Pedido(Bio(tipo), versao, (ref byte c) => brimeno.MontarRequisicao(tipo, versao.Tipo, ref c));
        bool antiga = bio is BiometriaNitgenAntiga;
        byte[] pacote = Resposta(bio, 1, antiga ? new byte[] { 5, 21 } : Encoding.ASCII.GetBytes("5.21"));
        // The handler's reader at the data offset, where VersaoPlacaBio and TratarRespostaBilhete read.
        string esperada = bio.FormarVersao(new EquipamentoInner { Pacote = pacote }, antiga ? 1 : 2);
        string obtida = brimeno.TratarRespostaVersaoPlacaFim(tipo, ref pacote);
        Assert.Equal(esperada, obtida);
        Assert.StartsWith("5.21", obtida);
    }

    [Theory, MemberData(nameof(Familias))]
    public void NumeroDeUsuarios(T tipo)
    {
        var numero = new NumeroUsuariosCadastrados();
        Biometria bio = Pedido(Bio(tipo), numero, (ref byte c) => brimeno.MontarRequisicao(tipo, numero.Tipo, ref c));
        byte[] pacote = Resposta(bio, 1, 0x01, 0x2C);
        Tratar(bio, numero, pacote);
        Assert.Equal(300, ((EventoQuantidadeUsuarios)evento).Quantidade);
        Assert.Equal(300, brimeno.TrataNumeroUsuarios(tipo, ref pacote));
    }

    [Theory, MemberData(nameof(Familias))]
    public void ListaDeUsuarios(T tipo)
    {
        // The third page: InterfaceBio has asked pages 0 and 1 and PacoteSolicitado is 2.
        Biometria bio = Bio(tipo);
        bio.PacoteSolicitado = 2;
        var lista = new ListaUsuariosCadastrados();
        Pedido(bio, lista, (ref byte c) => brimeno.MontarSolicitarListaUsuarios(tipo, 2, ref c));

        byte[] pacote = Resposta(bio, 1, 2, 3, 0x01, 0x94);
        Tratar(bio, lista, pacote);
        byte numero = 0, quantidade = 0;
        short tamanho = 0;
        Assert.Equal(1, brimeno.TratarRespostaListaUsuarios(tipo, ref pacote, ref numero, ref quantidade, ref tamanho));
        Assert.Equal(2, numero);
        Assert.Equal(bio.UltimoPacoteLista, quantidade);
        Assert.Equal(bio.TamanhoPacoteReceber, tamanho);
        Assert.Equal(404, tamanho);
    }

    [Theory, MemberData(nameof(Familias))]
    public void TemplateDoUsuario(T tipo)
    {
        var solicitar = new SolicitarTemplate { Usuario = "1234" };
        Biometria bio = Pedido(Bio(tipo), solicitar, (ref byte c) => brimeno.MontarSolicitarTemplate(tipo, "0001234", ref c));

        // The terminal keeps the record in the layout InterfaceBio writes when it inserts a user;
        // the emulated modules send no size (844 on both paths).
        byte[] t1 = Template(tipo, 3), t2 = Template(tipo, 7);
        byte[] registro = bio.MontarTemplateEnvio(new IncluirUsuario { Usuario = "1234", bTemplate1 = t1, bTemplate2 = t2 });
        byte[] pacote = bio.Emulado ? Resposta(bio, 1, 0, 0) : Resposta(bio, 1, (byte)(registro.Length >> 8), (byte)registro.Length);
        Tratar(bio, solicitar, pacote);
        short tamanho = 0;
        Assert.Equal(1, brimeno.TratarRespostaTemplate(tipo, ref pacote, ref tamanho));
        Assert.Equal(registro.Length, bio.TamanhoPacoteReceber);
        Assert.Equal(registro.Length, tamanho);

        // The record itself, as ReceberUsuarioBio reads it and TratarTemplateUsuario raises it.
        evento = null;
        var inner = new EquipamentoInner { Numero = 1, biometria = bio, requisicao = solicitar, Pacote = registro };
        Brimeno.ComunicacaoBio.Comunicacao.Estados.TratarTemplateUsuario.getInstance().Processar(inner);
        var recebido = (EventoTemplateUsuario)evento;
        string usuario = null;
        byte[] r1 = null, r2 = null;
        brimeno.TratarTemplatesRecebidos(tipo, ref registro, ref usuario, ref r1, ref r2);
        Assert.Equal("1234", recebido.Usuario);
        Assert.Equal(recebido.Usuario, usuario);
        Assert.Equal(recebido.Template, new[] { Hex(r1), Hex(r2) });
        Assert.Equal(t1, r1);
        Assert.Equal(t2, r2);
    }

    [Theory, MemberData(nameof(Familias))]
    public void ExclusaoDeUsuario(T tipo)
    {
        var excluir = new ExcluirTemplate { Usuario = "1234" };
        Biometria bio = Pedido(Bio(tipo), excluir, (ref byte c) => brimeno.MontarExclusaoUsuario(tipo, "1234", ref c));
        byte[] pacote = Resposta(bio, 1);
        Tratar(bio, excluir, pacote);
        Assert.Equal(((EventoExcluirUsuario)evento).Resposta, brimeno.TratarRespostaExlusao(tipo, ref pacote));
    }

    // InterfaceBio.RegistrarUsuarioLeitor(n, 1, dedo, "") with the step that ends the enrolment for
    // the family (FinalizaCadastro: 2 on the emulated, 1 on the others); the no-I/O call names no user.
    [Theory, MemberData(nameof(Familias))]
    public void GravarUsuarioPeloLeitor(T tipo)
    {
        byte passo = (byte)(tipo <= T.ModeloEmulado ? 2 : 1);
        var cadastrar = new CadastrarUsuarioLeitor { Usuario = "", SolicitarTemplate = passo, QtdTemplatesCadastro = 1 };
        Biometria bio = Pedido(Bio(tipo), cadastrar, (ref byte c) => brimeno.MontarGravarUsuarioPeloLeitor(tipo, passo, ref c));
        byte[] pacote = Resposta(bio, 1, 0, 5);
        Tratar(bio, cadastrar, pacote);
        Assert.Equal(1, ((EventoResultado)evento).Resultado);
        Assert.Equal(1, brimeno.TratarRespostaInclusaoLeitor(tipo, ref pacote, 0));
    }

    [Theory, MemberData(nameof(Familias))]
    public void VerificacaoDeUsuario(T tipo)
    {
        var verificar = new VerificarUsuarioBio { Usuario = "1234" };
        Biometria bio = Pedido(Bio(tipo), verificar, (ref byte c) => brimeno.MontarVerificarUsuario(tipo, "1234", ref c));
        byte[] pacote = Resposta(bio, 2);
        Tratar(bio, verificar, pacote);
        Assert.Equal(2, ((EventoResultado)evento).Resultado);
        Assert.Equal(2, brimeno.TratarRespostaVerificacao(tipo, ref pacote));
    }

    [Theory, MemberData(nameof(Familias))]
    public void IdentificacaoDeUsuario(T tipo)
    {
        var identificar = new IdentificarUsuarioBio();
        Biometria bio = Pedido(Bio(tipo), identificar, (ref byte c) => brimeno.MontarRequisicao(tipo, identificar.Tipo, ref c));
        // The old Nitgen sends the card as 16 ASCII digits, the others as 8 BCD bytes raised by one.
        byte[] cartao = bio is BiometriaNitgenAntiga ? Encoding.ASCII.GetBytes("0000000000001234")
            : bio.ConverterNumeroCartaoParaBCDMaisUm("1234", 8);
        byte[] pacote = Resposta(bio, 1, cartao);
        Tratar(bio, identificar, pacote);
        var identificado = (EventoIdentificacao)evento;
        string usuario = null;
        Assert.Equal(identificado.Resposta, brimeno.TratarRespostaIdentificacao(tipo, ref pacote, ref usuario));
        Assert.Equal("0000000000001234", identificado.Cartao);
        Assert.Equal(identificado.Cartao, usuario);
    }

    [Theory, MemberData(nameof(Familias))]
    public void TemplateDoSensor(T tipo)
    {
        var receber = new ReceberTemplateSensor();
        Biometria bio = Pedido(Bio(tipo), receber, (ref byte c) => brimeno.ReceberTemplateSensor(tipo, ref c));
        byte[] pacote = Resposta(bio, 1, 0x01, 0xF6);
        Tratar(bio, receber, pacote);
        short tamanho = 0;
        Assert.Equal(1, brimeno.TratarTamanhoTemplateSensor(tipo, ref pacote, ref tamanho));
        Assert.Equal(bio.TamanhoPacoteReceber, tamanho);
        Assert.Equal(502, tamanho);

        // A finger that failed: InterfaceBio reports the status, and no size is read.
        pacote = Resposta(bio, 3, 0x7F, 0x7F);
        Tratar(bio, receber, pacote);
        Assert.Equal(((EventoTemplateSensor)evento).Resposta, brimeno.TratarTamanhoTemplateSensor(tipo, ref pacote, ref tamanho));
        Assert.Equal(502, tamanho);
    }

    [Theory, MemberData(nameof(Familias))]
    public void ConfigurarIdentificacaoVerificacao(T tipo)
    {
        var configurar = new Brimeno.ComunicacaoBio.Biometria.Requisicao.ConfigurarIdentificacaoVerificacao { Identificacao = 1, Verificacao = 0 };
        Biometria bio = Pedido(Bio(tipo), configurar, (ref byte c) => brimeno.ConfigurarIdentificacaoVerificacao(tipo, 1, 0, ref c));
        byte[] pacote = Resposta(bio, 1, 5);
        Tratar(bio, configurar, pacote);
        Assert.Equal(5, ((EventoResultado)evento).Resultado);
        Assert.Equal(5, brimeno.TratarRespConfigIdentificacaoVerificacao(tipo, ref pacote));
    }

    // Estados.IncluirUsuario sends MontarTemplateEnvio with 121 (emulated) or 131; dataHora is where
    // each build stamps the current time (-1: none).
    [Theory, MemberData(nameof(Familias))]
    public void InclusaoDeUsuario(T tipo)
    {
        Biometria bio = Bio(tipo);
        int dataHora = tipo == T.ModeloEmulado ? 836 : tipo == T.ModeloNaoEmulado || tipo == T.ModeloNitgen ? 40 : -1;
        byte[] t1 = Template(tipo, 3), t2 = Template(tipo, 7);
        byte comando = 0;
        byte[] pacote = brimeno.MontarInclusao(tipo, "1234", ref t1, ref t2, ref comando);
        Assert.Equal(bio.Emulado ? 121 : 131, comando);
        MesmoPacote(bio.MontarTemplateEnvio(new IncluirUsuario { Usuario = "1234", bTemplate1 = t1, bTemplate2 = t2 }), pacote, dataHora);
        // The light layout takes two templates on both paths.
        if (tipo != T.ModeloEmuladoLight)
            MesmoPacote(bio.MontarTemplateEnvio(new IncluirUsuario { Usuario = "1234", bTemplate1 = t1 }),
                brimeno.MontarInclusao1Template(tipo, "1234", ref t1, ref comando), dataHora);

        byte[] resposta = Resposta(bio, 1);
        Tratar(bio, new IncluirUsuario { Usuario = "1234" }, resposta);
        Assert.Equal(((EventoIncluirUsuario)evento).Retorno, brimeno.TratarRespostaRequisicao(tipo, ref resposta));
    }

    private static void MesmoPacote(byte[] esperado, byte[] obtido, int dataHora)
    {
        if (dataHora >= 0)
        {
            Array.Clear(esperado, dataHora, 8);
            Array.Clear(obtido, dataHora, 8);
        }
        Assert.Equal(esperado, obtido);
    }

    [Fact]
    public void AjustesNitgen()
    {
        // EnviarAjustesBiometricosNitgen's 16 settings (FormarAjustesNitgen), which the direct mode
        // stores in the handler and AjustesBio sends as request 61, the same each time it is built;
        // the values lie in the ranges MontarAjustesBio keeps (it puts defaults in place of the others).
        byte[] ajustes = { 2, 40, 20, 7, 5, 40, 30, 1, 0, 5, 50, 70, 1, 0, 0, 0 };
        Biometria bio = Bio(T.ModeloNitgen);
        bio.Ajustes = (byte[])ajustes.Clone();
        byte comando = 0;
        byte[] esperado = brimeno.MontarAjustesBiometricos(T.ModeloNitgen, ref ajustes, ref comando);
        Assert.Equal(esperado, new AjustesBio().GerarRequisicao(bio));
        Assert.Equal(esperado, new AjustesBio().GerarRequisicao(bio));
        Assert.Equal(bio.ComandoRequisicao(), comando);
    }
}

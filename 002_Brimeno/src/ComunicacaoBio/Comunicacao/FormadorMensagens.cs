/*
 * Turns calls for biometric work on terminals into EquipamentoInner entries and hands them to the
 * Maquina singleton, whose ListInner holds one entry per terminal number. Most public methods fill
 * a new entry with a request object, a state from Estados and the settings held in this object's
 * properties. They then pass it to Iniciar, IniciarDados or IniciarRepostaRequisicao, which look
 * the terminal up by Numero, add the entry if it is new or copy its fields onto the stored one,
 * and start the machine if it is not running. DefinirSolicitacaoAtual makes each request object as
 * a fresh instance of the type that listaRequisicao maps to the request kind, so the constructor
 * fills that table before any call. When TesteDireto is set, DefinirTeste marks entries as direct
 * and gives them a Cama or Nitgen biometria of their own.
 */
using System;
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Enumeradores;


namespace Brimeno.ComunicacaoBio.Comunicacao
{
    /// <summary>
    /// One instance holds the settings it stamps on the entries it builds. Changing a property
    /// affects only later calls, because entries already queued keep the values copied into them.
    /// </summary>
    public class FormadorMensagens
    {

        private int versaoFirmware;

        /// <summary>
        /// Copied into each entry's Direto by DefinirTeste. When it is true, an entry with no
        /// biometria gets one built by DefinirBiometriaDireta, and MontarEnviarAjustesBio picks its
        /// direct branch.
        /// </summary>
        public bool TesteDireto { get; set; }

        /// <summary>
        /// Read only by DefinirBiometriaDireta: true gives a BiometriaCama and false a
        /// BiometriaNitgen. It has no effect on entries that already carry a biometria, nor on the
        /// two lists of users without fingerprint, which always get BiometriaNitgen.
        /// </summary>
        public bool Cama { get; set; }

        /// <summary>
        /// Passed to CarregarObjetoBioMetrico when Iniciar keeps an entry whose objeto list is
        /// empty.
        /// </summary>
        public bool Light { get; set; }

        /// <summary>
        /// Copied into entries by IncluirUsuario, ProcessoRequisicao and DefinirSolicitacaoAtual,
        /// and Iniciar then carries it onto the stored entry.
        /// </summary>
        public int VersaoFirmware
        {
            get
            {
                return versaoFirmware;
            }
            set
            {
                versaoFirmware = value;
            }
        }

        /// <summary>
        /// TipoBiometria and Biometrico are plain numbers copied onto entries next to
        /// VersaoFirmware. The biometria object itself is chosen elsewhere.
        /// </summary>
        public int TipoBiometria { get; set; }

        public int Biometrico { get; set; }


        /// <summary>
        /// Maps each RequisicaoBiometrica value to a request object, whose class gives each call of
        /// that type a fresh one of its own.
        /// </summary>
        private IDictionary<int, Brimeno.ComunicacaoBio.Biometria.Requisicao.AbstractRequisicao> listaRequisicao
            = new Dictionary<int, Brimeno.ComunicacaoBio.Biometria.Requisicao.AbstractRequisicao>();

        /// <summary>
        /// Fills listaRequisicao once, and every method that goes through DefinirSolicitacaoAtual
        /// depends on that table.
        /// </summary>
        public FormadorMensagens()
        {
            CarregarDicionarioRequisicoes();
        }

        /// <summary>
        /// Inclui um usuario no leitor biometrico que está conectado ao inner
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicao">Tipo da solicitação biometrica</param>
        /// <param name="usuario">Identificação do usuario</param>
        /// <param name="template1">Primeiro template do usuario</param>
        /// <param name="template2">Segundo template do usuario</param>
        public void IncluirUsuario(int numeroInner, RequisicaoBiometrica requisicao, string usuario, string template1, string template2)
        {
            // Builds the IncluirUsuario request directly, not through listaRequisicao. It sets
            // TemplateString true to match the string fields it fills, where the byte-array
            // overload below fills bTemplate1 and bTemplate2 and sets it false.
            Brimeno.ComunicacaoBio.Entidades.EquipamentoInner dadosInner = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            dadosInner.requisicao = new Brimeno.ComunicacaoBio.Biometria.Requisicao.IncluirUsuario();
            dadosInner.Numero = numeroInner;
            dadosInner.TipoRequisicao = requisicao;
            dadosInner.requisicao.Template1 = template1;
            dadosInner.requisicao.Template2 = template2;
            dadosInner.requisicao.TemplateString = true;
            dadosInner.requisicao.Usuario = usuario;
            dadosInner.VersaoFirmware = this.VersaoFirmware;
            dadosInner.Biometrico = Biometrico;
            dadosInner.TipoBiometria = TipoBiometria;
            dadosInner.EstadoProcesso = Estados.IncluirUsuario.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// Inclui um usuario no leitor biometrico que está conectado ao inner
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicao">Tipo da solicitação biometrica</param>
        /// <param name="usuario">Identificação do usuario</param>
        /// <param name="template1">Primeiro template do usuario</param>
        /// <param name="template2">Segundo template do usuario</param>
        public void IncluirUsuario(int numeroInner, RequisicaoBiometrica requisicao, string usuario, ref byte[] template1, ref byte[] template2)
        {
            // The arrays are stored by reference, not copied, so if the caller changes them
            // afterwards, the request holds the changed bytes.
            Brimeno.ComunicacaoBio.Entidades.EquipamentoInner dadosInner = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            dadosInner.requisicao = new Brimeno.ComunicacaoBio.Biometria.Requisicao.IncluirUsuario();
            dadosInner.Numero = numeroInner;
            dadosInner.TipoRequisicao = requisicao;
            dadosInner.requisicao.bTemplate1 = template1;
            dadosInner.requisicao.bTemplate2 = template2;
            dadosInner.requisicao.TemplateString = false;
            dadosInner.requisicao.Usuario = usuario;
            dadosInner.VersaoFirmware = this.VersaoFirmware;
            dadosInner.Biometrico = Biometrico;
            dadosInner.TipoBiometria = TipoBiometria;
            dadosInner.EstadoProcesso = Estados.IncluirUsuario.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// Goes through IniciarDados, which copies only the command, the data size, the packet and
        /// the states onto a known terminal. The requested size travels in TamamanhoDados.
        /// </summary>
        public void SolicitarDados(int numeroInner, byte comando, int tamanho)
        {
            Entidades.EquipamentoInner dadosInner = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            dadosInner.Numero = numeroInner;
            // No EstadoProcesso is set, so for a known terminal IniciarDados overwrites the stored
            // EstadoProcesso with whatever a new EquipamentoInner holds there.
            dadosInner.EstadoAtual = Estados.SolicitaDados.getInstance();
            dadosInner.Comando = comando;
            dadosInner.TamamanhoDados = tamanho;
            IniciarDados(dadosInner);
        }

        /// <summary>
        /// This is a command with no payload. PacoteEnvio stays as a new entry has it, and
        /// IniciarDados copies that onto a stored entry, replacing any earlier packet.
        /// </summary>
        public void EnviarDados(int numeroInner, byte comando)
        {
            Entidades.EquipamentoInner dadosInner = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            dadosInner.Numero = numeroInner;
            dadosInner.Comando = comando;
            dadosInner.EstadoAtual = Estados.EnviarComando.getInstance();
            dadosInner.Comando = comando;
            IniciarDados(dadosInner);
        }

        /// <summary>
        /// Same as the overload above, except that the payload array goes into PacoteEnvio by
        /// reference.
        /// </summary>
        public void EnviarDados(int numeroInner, byte comando, byte[] dados)
        {
            Entidades.EquipamentoInner dadosInner = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            dadosInner.Numero = numeroInner;
            dadosInner.Comando = comando;
            dadosInner.EstadoAtual = Estados.EnviarComando.getInstance();
            dadosInner.PacoteEnvio = dados;
            dadosInner.Comando = comando;
            IniciarDados(dadosInner);
        }


        /// <summary>
        /// Merges by Numero. A terminal not yet in ListInner gets InnerAtual itself, while a known
        /// one keeps its stored object in the list and only receives the five fields below. No
        /// DefinirTeste, IniciarPacote or CarregarObjetoBioMetrico runs here, so the direct flag,
        /// the packet counter and the loaded objects stay as they were.
        /// </summary>
        private void IniciarDados(Entidades.EquipamentoInner InnerAtual)
        {

            Entidades.EquipamentoInner tmpDadosInner = Maquina.getInstance().ListInner.Find(delegate(Entidades.EquipamentoInner a) { return a.Numero == InnerAtual.Numero; });

            if (tmpDadosInner == null)
            {
                Maquina.getInstance().ListInner.Add(InnerAtual);
            }
            else
            {
                tmpDadosInner.Comando = InnerAtual.Comando;
                tmpDadosInner.TamamanhoDados = InnerAtual.TamamanhoDados;
                tmpDadosInner.PacoteEnvio = InnerAtual.PacoteEnvio;
                tmpDadosInner.EstadoAtual = InnerAtual.EstadoAtual;
                tmpDadosInner.EstadoProcesso = InnerAtual.EstadoProcesso;
            }
            if (!Maquina.getInstance().Executando)
                Maquina.getInstance().Iniciar();
        }

        /// <summary>
        /// Faz uma solicitação biometrica em um leitor que está conectado a um Inner
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicao">Tipo da solicitação biometrica</param>
        /// <param name="usuario">Número do template cadastrado no leitor</param>
        public void ProcessoRequisicao(int numeroInner, RequisicaoBiometrica requisicao, string usuario)
        {
            // Usuario carries the number of the template stored on the reader. The request kind
            // decides which request class holds it; for example, ExcluirUsuario maps to
            // ExcluirTemplate.
            Brimeno.ComunicacaoBio.Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, requisicao);
            dadosInner.requisicao.Usuario = usuario;
            dadosInner.EstadoProcesso = Estados.EnviarRequisicao.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            dadosInner.VersaoFirmware = this.VersaoFirmware;
            dadosInner.Biometrico = Biometrico;
            dadosInner.TipoBiometria = TipoBiometria;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// Faz uma solicitação biometrica em um leitor que está conectado a um Inner apenas com a requisição
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicaoModelo">Tipo da solicitação biometrica</param>
        public void ProcessoRequisicao(int numeroInner, RequisicaoBiometrica requisicaoModelo)
        {
            // For kinds sent with no user, such as ModeloPlacaFim or NumeroUsuariosCadastrados,
            // the request object keeps the values its constructor gives.
            Brimeno.ComunicacaoBio.Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, requisicaoModelo);
            dadosInner.EstadoProcesso = Estados.EnviarRequisicao.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            dadosInner.VersaoFirmware = this.VersaoFirmware;
            dadosInner.Biometrico = Biometrico;
            dadosInner.TipoBiometria = TipoBiometria;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// Faz uma solicitação biometrica em um leitor que está conectado a um Inner
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicao">Tipo da solicitação biometrica</param>
        /// <param name="usuario">Número do template cadastrado no leitor</param>
        /// <param name="TipoBiometria">Biometria usada na comunicação com o leitor</param>
        public void ProcessoRequisicao(int numeroInner, RequisicaoBiometrica requisicao, string usuario, Biometria.Biometria TipoBiometria)
        {
            // Inside this method the parameter TipoBiometria hides the property of the same name.
            // The parameter goes to dadosInner.biometria, while the entry's numeric TipoBiometria
            // was already copied from the property by DefinirSolicitacaoAtual.
            Brimeno.ComunicacaoBio.Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, requisicao);
            dadosInner.requisicao.Usuario = usuario;
            dadosInner.EstadoProcesso = Estados.EnviarRequisicao.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            // This replaces any direct-test biometria that DefinirTeste built inside
            // DefinirSolicitacaoAtual. When the caller passes a non-null one, Iniciar keeps it,
            // because DefinirTeste builds a biometria only when none is set.
            dadosInner.biometria = TipoBiometria;
            dadosInner.VersaoFirmware = this.VersaoFirmware;
            dadosInner.Biometrico = Biometrico;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// Faz uma solicitação para informar Identificação ou Verificação em um em um leitor biometrico que está conectado ao inner.
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicao">Tipo da solicitação para o leitor biometrico</param>
        /// <param name="identificacao">Informação identificação</param>
        /// <param name="verificacao">Informação Verificação</param>
        public void ConfigurarIdentificacaoVerificacao(int numeroInner, RequisicaoBiometrica requisicao, byte identificacao, byte verificacao)
        {
            // identificacao and verificacao go into the request as raw bytes, with no range check
            // made here.
            Brimeno.ComunicacaoBio.Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, requisicao);
            dadosInner.requisicao.Identificacao = identificacao;
            dadosInner.requisicao.Verificacao = verificacao;
            dadosInner.EstadoProcesso = Estados.EnviarRequisicao.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// Solicita o cadastro da biometria de um usuario no leitor biometrico. Deverá ser enviada os 2 templates como retorno
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="requisicao">Tipo da solicitação para o leitor biometrico</param>
        /// <param name="qtdTemplate">Quantidade de templates válidos para o cadastro.(1 ou 2)</param>
        /// <param name="dedo">Número do dedo que será cadastrado.</param>
        /// <param name="cartao">Número do cartão que será cadastrado o(s) dedos.</param>
        public void RegistrarUsuarioLeitor(int numeroInner, RequisicaoBiometrica requisicao, int qtdTemplate, byte dedo, string cartao)
        {
            Entidades.EquipamentoInner dadosInner = null;

            // requisicao picks the request class; for example, RegistrarUsuarioSensor gives
            // CadastrarUsuarioLeitor. The card number goes into Usuario and the finger number into
            // SolicitarTemplate.
            dadosInner = DefinirSolicitacaoAtual(numeroInner, requisicao);
            dadosInner.requisicao.QtdTemplatesCadastro = qtdTemplate;
            dadosInner.requisicao.Usuario = cartao;
            dadosInner.requisicao.SolicitarTemplate = dedo;
            dadosInner.TipoRequisicao = requisicao;
            dadosInner.EstadoProcesso = Estados.EnviarRequisicao.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);

        }

        /// <summary>
        /// Solicita uma verificação de um template colocado no parametro contra 1 template da base de dados do leitor biometrico.
        /// </summary>
        /// <param name="numeroInner">Número do Inner onde o leitor biometrico está conectado</param>
        /// <param name="template">Template que será verificado contra o template enviado.</param>
        public void VerificarUsuarioTemplate(int numeroInner, string template)
        {
            Entidades.EquipamentoInner dadosInner;
            // The kind is fixed to MatchTemplate, which listaRequisicao maps to MathTemplate. The
            // state is Estados.MatchTemplate rather than EnviarRequisicao.
            dadosInner = this.DefinirSolicitacaoAtual(numeroInner, RequisicaoBiometrica.MatchTemplate);

            dadosInner.requisicao.Template1 = template;
            dadosInner.EstadoProcesso = Estados.MatchTemplate.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);

        }

        /// <summary>
        /// The entry gets a BiometriaNitgen whatever Cama says, and the list object from
        /// DefinirTipoListaOffLine is attached to it. Only TipoRequisicao is set; no request object
        /// is created.
        /// </summary>
        public void EnviarUsuariosSemdigital(int numeroInner, String[] usuariosSemDigital, int QuantidadeDigitos, TipoUsuariosSemDigital Tipo)
        {
            Entidades.EquipamentoInner InnerAtual = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            InnerAtual.Numero = numeroInner;
            InnerAtual.biometria = new Brimeno.ComunicacaoBio.Biometria.BiometriaNitgen();
            InnerAtual.TipoRequisicao = RequisicaoBiometrica.MatchTemplate;
            List<string> Lista = new List<string>();

            // Copies the array into a new list, so later changes to the caller's array do not
            // reach it. A null array throws in the foreach.
            foreach (String str in usuariosSemDigital)
                Lista.Add(str);

            InnerAtual.biometria.UsuariosSemDigital = DefinirTipoListaOffLine(Tipo, Lista, QuantidadeDigitos);

            InnerAtual.EstadoProcesso = Estados.ListaUsuariosSemDigital.getInstance();
            InnerAtual.EstadoAtual = InnerAtual.EstadoProcesso;

            Iniciar(InnerAtual);

        }

        /// <summary>
        /// Same setup as EnviarUsuariosSemdigital, but with no users: ListaUsuarios is null and the
        /// state is ReceberListaUsuariosSemDigital.
        /// </summary>
        public void SolicitarUsuariosSemDigital(int numeroInner, int QuantidadeDigitos, TipoUsuariosSemDigital Tipo)
        {
            Entidades.EquipamentoInner InnerAtual = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            InnerAtual.Numero = numeroInner;
            InnerAtual.biometria = new Brimeno.ComunicacaoBio.Biometria.BiometriaNitgen();
            InnerAtual.TipoRequisicao = RequisicaoBiometrica.MatchTemplate;

            InnerAtual.biometria.UsuariosSemDigital = DefinirTipoListaOffLine(Tipo, null, QuantidadeDigitos);

            InnerAtual.EstadoProcesso = Estados.ReceberListaUsuariosSemDigital.getInstance();
            InnerAtual.EstadoAtual = InnerAtual.EstadoProcesso;

            Iniciar(InnerAtual);
        }

        /// <summary>
        /// The common end of every settings method. It carries the packet and the command byte on a
        /// new entry and picks the state from TesteDireto; Iniciar then copies PacoteEnvio and
        /// ComandoEnvio onto a known terminal.
        /// </summary>
        public void MontarEnviarAjustesBio(int numeroInner, byte[] pacote, byte comando)
        {
            Entidades.EquipamentoInner InnerAtual = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            InnerAtual.Numero = numeroInner;
            InnerAtual.PacoteEnvio = pacote;
            InnerAtual.ComandoEnvio = comando;

            // In direct test mode a fresh entry has no biometria yet, so one is created and the
            // settings state is chosen from it. Outside test mode the settings go through the
            // EnviarAjusteBio state.
            if (TesteDireto)
            {
                // If biometria is already set, this branch chooses no state, and both states stay
                // as a new entry holds them.
                if (InnerAtual.biometria == null)
                {
                    DefinirBiometriaDireta(InnerAtual);
                    InnerAtual.biometria.Ajustes = InnerAtual.PacoteEnvio;
                    InnerAtual.Direto = true;
                    // EstadoAtual is copied from EstadoProcesso only after DefinirEstadoAjustesBio
                    // has run, so whatever that call leaves in EstadoProcesso becomes the starting
                    // state.
                    InnerAtual.biometria.DefinirEstadoAjustesBio(InnerAtual);
                    InnerAtual.EstadoAtual = InnerAtual.EstadoProcesso;
                }
            }
            else
                DefinirAjusteTeste(InnerAtual);
            Iniciar(InnerAtual);
        }

        /*Define a próxima ou a atual ação no processo de aplicar novos ajustes*/
        private void DefinirAjusteTeste(Entidades.EquipamentoInner InnerAtual)
        {
            // Direto is read again from TesteDireto. From MontarEnviarAjustesBio this method is
            // reached only when TesteDireto is false, so there it takes the EnviarAjusteBio
            // branch.
            InnerAtual.Direto = TesteDireto;
            if (InnerAtual.Direto)
            {
                // In the direct branch a local biometria is built, the packet becomes its Ajustes,
                // and the entry starts in EnviarRequisicao.
                DefinirBiometriaDireta(InnerAtual);
                InnerAtual.biometria.Ajustes = InnerAtual.PacoteEnvio;
                InnerAtual.EstadoProcesso = Estados.EnviarRequisicao.getInstance();
                InnerAtual.EstadoAtual = InnerAtual.EstadoProcesso;
            }
            else
            {
                // The packet stays in PacoteEnvio and ComandoEnvio, from where Iniciar copies it
                // onto the stored entry.
                InnerAtual.EstadoProcesso = Estados.EnviarAjusteBio.getInstance();
                InnerAtual.EstadoAtual = InnerAtual.EstadoProcesso;
            }
        }

        /// <summary>
        /// Nitgen settings use command 0x85 with the 16-byte packet from FormarAjustesNitgen. The
        /// Cama, Sagem and raw settings methods use 0x84.
        /// </summary>
        public void EnviarAjustesBioNitgen(int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte capturaAdaptativa, byte timeoutIdentificacao, byte NivelDedoVivo, byte modelo)
        {
            byte comando = 0;
            byte[] novoPacote = null;

            comando = 0x85;

            novoPacote = FormarAjustesNitgen(segIdentificacao, segVerificacao, recusarDigitalLatente, capturaAdaptativa, timeoutIdentificacao, NivelDedoVivo);

            MontarEnviarAjustesBio(numeroInner, novoPacote, comando);

        }

        /// <summary>
        /// Builds a four-byte packet: a leading 1, then the security level, the timeout and the
        /// duplicate-finger flag in that order. For example, (5, 10, 1) gives {1, 5, 10, 1}.
        /// </summary>
        public void EnviarAjustesBioCama(int numeroInner, byte segIdentificacao, byte timeoutIdentificacao, byte DedoDuplicado)
        {
            byte comando = 0x84;
            byte[] novoPacote = new byte[4];
            novoPacote[0] = 1;
            novoPacote[1] = segIdentificacao;
            novoPacote[2] = timeoutIdentificacao;
            novoPacote[3] = DedoDuplicado;

            MontarEnviarAjustesBio(numeroInner, novoPacote, comando);
        }

        /// <summary>
        /// Builds a five-byte packet led by 2 instead of the Cama packet's 1, followed by the four
        /// arguments in order. Both packets go with command 0x84.
        /// </summary>
        public void EnviarAjustesBioSagem(int numeroInner, byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte AcquisitionStrategy)
        {
            byte comando = 0x84;
            byte[] novoPacote = new byte[5];
            novoPacote[0] = 2;
            novoPacote[1] = segIdentificacao;
            novoPacote[2] = segVerificacao;
            novoPacote[3] = recusarDigitalLatente;
            novoPacote[4] = AcquisitionStrategy;

            MontarEnviarAjustesBio(numeroInner, novoPacote, comando);
        }

        /// <summary>
        /// Sends a packet built by the caller, unchanged, with command 0x84. Its layout, such as
        /// the Cama or Sagem one above, is up to the caller.
        /// </summary>
        public void EnviarAjustesBio(int numeroInner, byte[] ajustes)
        {
            byte comando = 0x84;
            MontarEnviarAjustesBio(numeroInner, ajustes, comando);
        }

        public void ReceberTemplateOnline(Inner.Interface.InnerInterface innerInterface, int numeroInner, RequisicaoBiometrica requisicao)
        {
            // Starts the entry directly in ReceberTemplateSensorBio, with the request object
            // mapped to requisicao.
            Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, requisicao);
            dadosInner.EstadoProcesso = Estados.ReceberTemplateSensorBio.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);
        }

        /// <summary>
        /// The dictionary only supplies a type, and Activator.CreateInstance makes a new object of
        /// it through its parameterless constructor, so separate calls never share one request
        /// object. A kind not among the fifteen registered raises KeyNotFoundException from the
        /// indexer. DefinirTeste runs here so that callers in direct mode can use biometria before
        /// Iniciar.
        /// </summary>
        private Entidades.EquipamentoInner DefinirSolicitacaoAtual(int numeroInner, RequisicaoBiometrica requisicao)
        {
            Entidades.EquipamentoInner dadosInner = new Brimeno.ComunicacaoBio.Entidades.EquipamentoInner();
            dadosInner.Numero = numeroInner;
            dadosInner.TipoRequisicao = requisicao;
            // For example, UsuarioExiste looks up the registered VerificarUsuarioBio, and a new
            // VerificarUsuarioBio is created from its type.
            dadosInner.requisicao = (Biometria.Requisicao.AbstractRequisicao)Activator.CreateInstance(listaRequisicao[(int)requisicao].GetType());
            dadosInner.VersaoFirmware = this.VersaoFirmware;
            dadosInner.Biometrico = Biometrico;
            dadosInner.TipoBiometria = TipoBiometria;
            DefinirTeste(dadosInner);
            return dadosInner;
        }

        /// <summary>
        /// There are three outcomes. An unknown terminal gets a new ValidarConexao entry stamped
        /// with AguardaComando now, which is added before the machine starts. A known terminal
        /// already in ValidarConexao is left alone, and a known terminal in any other state raises
        /// Conectado at once without its entry being touched.
        /// </summary>
        public void IniciarTesteConexao(int numeroInner)
        {
            Entidades.EquipamentoInner tmpDadosInner = null;
            tmpDadosInner = Maquina.getInstance().ListInner.Find(delegate(Entidades.EquipamentoInner a) { return a.Numero == numeroInner; });
            if (tmpDadosInner == null)
            {
                tmpDadosInner = new Entidades.EquipamentoInner();
                tmpDadosInner.Numero = numeroInner;
                tmpDadosInner.AguardaComando = DateTime.Now;
                tmpDadosInner.EstadoAtual = Estados.ValidarConexao.getInstance();
                tmpDadosInner.EstadoProcesso = Estados.ValidarConexao.getInstance();
                // IniciarPacote acts only if the new entry already has a biometria.
                IniciarPacote(tmpDadosInner);
                Maquina.getInstance().ListInner.Add(tmpDadosInner);
                if (!Maquina.getInstance().Executando)
                    Maquina.getInstance().Iniciar();

            }
            else if (!(tmpDadosInner.EstadoAtual is Estados.ValidarConexao))
            {
                InterfaceBio.getInstance().RaiseConectado(numeroInner);
            }
        }

        /// <summary>
        /// For a known terminal, the stored object stays in ListInner and receives the twelve
        /// fields below plus a packet reset. A value the caller left at its default therefore
        /// overwrites the stored one; for example, ValidarConexao sets no VersaoFirmware. Fields
        /// not listed, such as TamamanhoDados, AguardaComando, TempoManterConexao and objeto, keep
        /// their stored values.
        /// </summary>
        private void Iniciar(Entidades.EquipamentoInner InnerAtual)
        {
            // Runs again for entries that already went through DefinirSolicitacaoAtual, and builds
            // a biometria only if one is still missing.
            DefinirTeste(InnerAtual);
            // The lookup, the add and the start under the machine's lock: the end of a run
            // clears the list under it too.
            lock (Maquina.getInstance())
            {
                Entidades.EquipamentoInner tmpDadosInner = Maquina.getInstance().ListInner.Find(delegate(Entidades.EquipamentoInner a) { return a.Numero == InnerAtual.Numero; });
                if (tmpDadosInner == null)
                {
                    // Biometric objects are loaded only when the list is empty, so a terminal
                    // merged again keeps the ones it already has.
                    if (InnerAtual.objeto.Count == 0)
                        InnerAtual.CarregarObjetoBioMetrico(Light);
                    Maquina.getInstance().ListInner.Add(InnerAtual);
                }
                else
                {
                    tmpDadosInner.TipoRequisicao = InnerAtual.TipoRequisicao;
                    tmpDadosInner.requisicao = InnerAtual.requisicao;
                    tmpDadosInner.EstadoAtual = InnerAtual.EstadoAtual;
                    tmpDadosInner.EstadoProcesso = InnerAtual.EstadoProcesso;
                    tmpDadosInner.Direto = InnerAtual.Direto;
                    tmpDadosInner.VersaoFirmware = InnerAtual.VersaoFirmware;
                    tmpDadosInner.Biometrico = InnerAtual.Biometrico;
                    tmpDadosInner.TipoBiometria = InnerAtual.TipoBiometria;
                    // The biometria is replaced as well, so values kept on the old one, such as
                    // TamanhoPacoteReceber, are lost unless copied first, as SolicitarUsuarioBio
                    // does.
                    tmpDadosInner.biometria = InnerAtual.biometria;
                    tmpDadosInner.PacoteEnvio = InnerAtual.PacoteEnvio;
                    tmpDadosInner.ComandoEnvio = InnerAtual.ComandoEnvio;
                    tmpDadosInner.Comando = InnerAtual.Comando;
                    IniciarPacote(tmpDadosInner);
                    if (tmpDadosInner.objeto.Count == 0)
                        tmpDadosInner.CarregarObjetoBioMetrico(Light);
                }

                if (!Maquina.getInstance().Executando)
                    Maquina.getInstance().Iniciar();
            }
        }

        /// <summary>
        /// A lighter merge used by SolicitarRespostaDireto. A known terminal receives only the
        /// request kind, both states and Direto, and keeps its own requisicao and biometria, whose
        /// PacoteSolicitado is reset. No biometric objects are loaded here.
        /// </summary>
        private void IniciarRepostaRequisicao(Entidades.EquipamentoInner InnerAtual)
        {
            DefinirTeste(InnerAtual);
            Entidades.EquipamentoInner tmpDadosInner = Maquina.getInstance().ListInner.Find(delegate(Entidades.EquipamentoInner a) { return a.Numero == InnerAtual.Numero; });
            if (tmpDadosInner == null)
            {
                Maquina.getInstance().ListInner.Add(InnerAtual);
            }
            else
            {
                tmpDadosInner.TipoRequisicao = InnerAtual.TipoRequisicao;
                tmpDadosInner.EstadoAtual = InnerAtual.EstadoAtual;
                tmpDadosInner.EstadoProcesso = InnerAtual.EstadoProcesso;
                tmpDadosInner.Direto = InnerAtual.Direto;
                IniciarPacote(tmpDadosInner);
            }
            if (!Maquina.getInstance().Executando)
                Maquina.getInstance().Iniciar();
        }

        /// <summary>
        /// Both branches write Direto, so switching TesteDireto off makes later entries non-direct.
        /// An existing biometria is never replaced here.
        /// </summary>
        private void DefinirTeste(Entidades.EquipamentoInner InnerAtual)
        {
            InnerAtual.Direto = TesteDireto;
            if (InnerAtual.Direto && InnerAtual.biometria == null)
            {
                DefinirBiometriaDireta(InnerAtual);
            }
        }

        private void DefinirBiometriaDireta(Entidades.EquipamentoInner InnerAtual)
        {
            if (Cama)
            {
                InnerAtual.biometria = new Biometria.BiometriaCama();
            }
            else
            {
                InnerAtual.biometria = new Biometria.BiometriaNitgen();
            }
        }

        /// <summary>
        /// Acts only when the machine is online or connected, or the entry is direct. In that case
        /// an entry without biometria starts from SolicitarFirmware and the others from their
        /// EstadoProcesso, and AguardaComando is set to now; otherwise the states are left
        /// unchanged.
        /// </summary>
        private void DefinirEstadoAtual(Entidades.EquipamentoInner InnerAtual)
        {
            if (Maquina.getInstance().ModoOnline || Maquina.getInstance().Conectado || InnerAtual.Direto)
            {
                InnerAtual.EstadoAtual = (InnerAtual.biometria == null) ? Estados.SolicitarFirmware.getInstance() : InnerAtual.EstadoProcesso;
                InnerAtual.AguardaComando = DateTime.Now;
            }
        }

        /// <summary>
        /// Sets PacoteSolicitado to zero, so a request merged onto a known terminal does not start
        /// from the value left by the previous exchange. Entries without a biometria are skipped.
        /// </summary>
        private void IniciarPacote(Entidades.EquipamentoInner InnerAtual)
        {
            if (InnerAtual.biometria != null)
                InnerAtual.biometria.PacoteSolicitado = 0;
        }

        /// <summary>
        /// Bio250, Bio500 and Bio1000 map to the classes of the same names, and any other value,
        /// including one outside the enum, gives BioVariavel. The list reference and the digit
        /// count are stored as given, so a null list, as SolicitarUsuariosSemDigital passes, stays
        /// null.
        /// </summary>
        public Biometria.Usuarios.UsuariosSemDigital DefinirTipoListaOffLine(TipoUsuariosSemDigital tipo, List<String> ListaUsuarios, int quantidadeDigitos)
        {
            Biometria.Usuarios.UsuariosSemDigital Objeto = new Biometria.Usuarios.BioVariavel();

            switch (tipo)
            {
                case TipoUsuariosSemDigital.Bio250:
                    {
                        Objeto = new Biometria.Usuarios.Bio250();
                        break;
                    }

                case TipoUsuariosSemDigital.Bio500:
                    {
                        Objeto = new Biometria.Usuarios.Bio500();
                        break;
                    }

                case TipoUsuariosSemDigital.Bio1000:
                    {
                        Objeto = new Biometria.Usuarios.Bio1000();
                        break;
                    }

                default:
                    {
                        Objeto = new Biometria.Usuarios.BioVariavel();
                        break;
                    }
            }

            Objeto.ListaUsuarios = ListaUsuarios;
            Objeto.QuantidadeDigitos = quantidadeDigitos;

            return Objeto;
        }

        /// <summary>
        /// The caller's values go at offsets 3, 4, 7, 8, 11 and 12, and the other filled offsets
        /// hold fixed values. For example, segIdentificacao 5, segVerificacao 6 and every other
        /// argument 0 give {2,40,20,5,6,40,30,0,0,5,50,0,0,0,0,0}.
        /// </summary>
        private byte[] FormarAjustesNitgen(byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte capturaAdaptativa, byte timeoutIdentificacao, byte NivelDedoVivo)
        {
            // The packet is 16 bytes long. Bytes 13 to 15 stay zero.
            byte[] novoPacote = new byte[16];
            novoPacote[0] = 0x02;
            novoPacote[1] = 40;
            novoPacote[2] = 20;
            novoPacote[3] = segIdentificacao; //Segurança Identificação
            novoPacote[4] = segVerificacao; //Segurança Verificação
            novoPacote[5] = 40;
            novoPacote[6] = 30;
            novoPacote[7] = recusarDigitalLatente; // Latente
            novoPacote[8] = capturaAdaptativa; // Captura Adaptativa
            novoPacote[9] = 5;
            novoPacote[10] = 50;
            novoPacote[11] = timeoutIdentificacao; //Timeout ID
            novoPacote[12] = NivelDedoVivo; // Nivel Dedo Vivo

            return novoPacote;
        }

        /// <summary>
        /// Uses the same layout as FormarAjustesNitgen, shifted one byte right behind a leading
        /// 0x00, in 17 bytes; offsets 14 to 16 stay zero.
        /// </summary>
        private byte[] FormarAjustesNitgenNovo(byte segIdentificacao, byte segVerificacao, byte recusarDigitalLatente, byte capturaAdaptativa, byte timeoutIdentificacao, byte NivelDedoVivo)
        {
            //Nova
            byte[] novoPacote = new byte[17];
            novoPacote[0] = 0x00;
            novoPacote[1] = 0x02;
            novoPacote[2] = 40;
            novoPacote[3] = 20;
            novoPacote[4] = segIdentificacao; //Segurança Identificação
            novoPacote[5] = segVerificacao; //Segurança Verificação
            novoPacote[6] = 40;
            novoPacote[7] = 30;
            novoPacote[8] = recusarDigitalLatente; // Latente
            novoPacote[9] = capturaAdaptativa; // Captura Adaptativa
            novoPacote[10] = 5;
            novoPacote[11] = 50;
            novoPacote[12] = timeoutIdentificacao; //Timeout ID
            novoPacote[13] = NivelDedoVivo; // Nivel Dedo Vivo

            return novoPacote;
        }

        /// <summary>
        /// Registers one object per request kind, fifteen in all, which DefinirSolicitacaoAtual
        /// uses only for its type. Dictionary.Add throws ArgumentException on a key already
        /// present, so calling this again on the same instance after the constructor has run
        /// throws.
        /// </summary>
        public void CarregarDicionarioRequisicoes()
        {
            listaRequisicao.Add((int)RequisicaoBiometrica.ModeloPlacaFim, new Biometria.Requisicao.ModeloBio());
            listaRequisicao.Add((int)RequisicaoBiometrica.VersaoPlacaFim, new Biometria.Requisicao.VersaoPlacaBio());
            listaRequisicao.Add((int)RequisicaoBiometrica.NumeroUsuariosCadastrados, new Biometria.Requisicao.NumeroUsuariosCadastrados());
            listaRequisicao.Add((int)RequisicaoBiometrica.ListaUsuariosCadastradosASC, new Biometria.Requisicao.ListaUsuariosAsc());
            listaRequisicao.Add((int)RequisicaoBiometrica.ListaUsuariosCadastradosBCD, new Biometria.Requisicao.ListaUsuariosCadastrados());
            listaRequisicao.Add((int)RequisicaoBiometrica.TemplateUsuarioCadastrado, new Biometria.Requisicao.SolicitarTemplate());
            listaRequisicao.Add((int)RequisicaoBiometrica.ExcluirUsuario, new Biometria.Requisicao.ExcluirTemplate());
            listaRequisicao.Add((int)RequisicaoBiometrica.RegistrarUsuarioSensor, new Biometria.Requisicao.CadastrarUsuarioLeitor());
            listaRequisicao.Add((int)RequisicaoBiometrica.UsuarioExiste, new Biometria.Requisicao.VerificarUsuarioBio());
            listaRequisicao.Add((int)RequisicaoBiometrica.IdentificarUsuario, new Biometria.Requisicao.IdentificarUsuarioBio());
            listaRequisicao.Add((int)RequisicaoBiometrica.ReceberTemplateBiometrico, new Biometria.Requisicao.ReceberTemplateSensor());
            listaRequisicao.Add((int)RequisicaoBiometrica.ConfigurarIdentificacaoBio, new Biometria.Requisicao.ConfigurarIdentificacaoVerificacao());
            listaRequisicao.Add((int)RequisicaoBiometrica.InserirUsuario, new Biometria.Requisicao.IncluirUsuario());
            listaRequisicao.Add((int)RequisicaoBiometrica.MatchTemplate, new Biometria.Requisicao.MathTemplate());
            listaRequisicao.Add((int)RequisicaoBiometrica.AjustesBiometricos, new Biometria.Requisicao.AjustesBio());

        }

        #region teste direto

        public void SolicitarRespostaDireto(int numeroInner)
        {
            // Starts in SolicitarResposta through IniciarRepostaRequisicao, so a known terminal
            // keeps its current request object and biometria.
            Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, RequisicaoBiometrica.ConfigurarIdentificacaoBio);
            dadosInner.EstadoProcesso = Estados.SolicitarResposta.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            IniciarRepostaRequisicao(dadosInner);
        }

        public void SolicitarLista(Inner.Interface.InnerInterface innerInterface, int numeroInner)
        {
            // All the direct-test methods use a ConfigurarIdentificacaoBio request. Only the state
            // chosen next differs between them.
            Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, RequisicaoBiometrica.ConfigurarIdentificacaoBio);
            dadosInner.EstadoProcesso = Estados.ReceberListaUsuario.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            // The receive size is 1024 for the user list. biometria exists here when TesteDireto
            // is on, because DefinirSolicitacaoAtual ran DefinirTeste.
            dadosInner.biometria.TamanhoPacoteReceber = 1024;
            Iniciar(dadosInner);
        }

        public void SolicitarUsuarioBio(Inner.Interface.InnerInterface innerInterface, int numeroInner)
        {
            Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, RequisicaoBiometrica.ConfigurarIdentificacaoBio);
            dadosInner.EstadoProcesso = Estados.ReceberUsuarioBio.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            // The record's size is the one the module's reply announced, kept on the terminal's
            // biometria, which Iniciar replaces with this fresh one.
            Entidades.EquipamentoInner anterior = Maquina.getInstance().ListInner.Find(delegate(Entidades.EquipamentoInner a) { return a.Numero == numeroInner; });
            // Without a stored entry or a stored biometria, the fresh biometria keeps its own
            // initial size.
            if (anterior != null && anterior.biometria != null)
                dadosInner.biometria.TamanhoPacoteReceber = anterior.biometria.TamanhoPacoteReceber;
            Iniciar(dadosInner);
        }

        public void SolicitarTemplate(Inner.Interface.InnerInterface innerInterface, int numeroInner)
        {
            Entidades.EquipamentoInner dadosInner = DefinirSolicitacaoAtual(numeroInner, RequisicaoBiometrica.ConfigurarIdentificacaoBio);
            dadosInner.EstadoProcesso = Estados.ReceberTemplateSensorBio.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            // A template is read with a receive size of 502, against 1024 for the user list.
            dadosInner.biometria.TamanhoPacoteReceber = 502;
            Iniciar(dadosInner);
        }

        #endregion



        /// <summary>
        /// Puts the terminal (known or not) in the connection check: Conectado once it is
        /// connected, error 16 each wait period until then.
        /// </summary>
        public void ValidarConexao(int numeroInner)
        {
            // Goes through Iniciar, so, unlike IniciarTesteConexao, a known terminal is switched
            // into ValidarConexao too. Its request, biometria and firmware fields are overwritten
            // with those of this bare entry.
            Entidades.EquipamentoInner dadosInner = new Entidades.EquipamentoInner();
            dadosInner.Numero = numeroInner;
            dadosInner.EstadoProcesso = Estados.ValidarConexao.getInstance();
            dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
            Iniciar(dadosInner);
        }

        public void ManterComunicacao(int[] QtdInners)
        {
            // The array holds terminal numbers, not a count, and zero entries are skipped. For
            // example, {1, 0, 3} puts terminals 1 and 3 into ManterConexao with one Iniciar call
            // each.
            for (int i = 0; i < QtdInners.Length; i++)
            {
                if (QtdInners[i] != 0)
                {
                    Entidades.EquipamentoInner dadosInner = new Entidades.EquipamentoInner();
                    // TempoManterConexao starts at zero only on a terminal that Iniciar adds. For
                    // a known terminal the merge does not copy this field, so the stored value
                    // stays.
                    dadosInner.TempoManterConexao = 0;
                    dadosInner.Numero = QtdInners[i];
                    dadosInner.EstadoProcesso = Estados.ManterConexao.getInstance();
                    dadosInner.EstadoAtual = dadosInner.EstadoProcesso;
                    Iniciar(dadosInner);
                }
            }
        }
    }
}

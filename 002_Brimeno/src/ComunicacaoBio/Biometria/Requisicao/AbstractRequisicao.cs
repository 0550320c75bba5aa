/*
 * Holds the parameters of one biometric request and the reply-handling helpers its subclasses
 * share. Each subclass fixes Tipo in its constructor. It builds the outgoing bytes in
 * GerarRequisicao from the reader's base frame and reads the reply from inner.Pacote in
 * TratarRespostaRequisicao. A zero status byte sends the request through SolicitarNovamente, which
 * keeps polling until the reader's time limit runs out. Other outcomes finish the machine and
 * raise an event through InterfaceBio.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public abstract class AbstractRequisicao
    {
        #region Atributos

        /// <summary>
        /// Request code sent to the reader; ConfigurarIdentificacaoVerificacao,
        /// NumeroUsuariosCadastrados and VersaoPlacaBio set 60, 3 and 2.
        /// </summary>
        private byte tipo;
        private int qtdTemplatesCadastro;
		private byte solicitarTemplate;
		private string template1;
		private string template2;
        private byte[] templateBytes1;
        private byte[] templateBytes2;
        private bool templateString;
        private string usuario;
        /// <summary>
        /// Identificacao and Verificacao are written into the frame by
        /// ConfigurarIdentificacaoVerificacao as two consecutive bytes starting at PosicaoInicial.
        /// </summary>
        private byte identificacao;
        private byte verificacao;

        #endregion

        #region Propriedades

        public byte Tipo
        {
            get { return tipo; }
            set { tipo = value; }
        }

        public int QtdTemplatesCadastro
        {
            get { return qtdTemplatesCadastro; }
            set { qtdTemplatesCadastro = value; }
        }

		public byte SolicitarTemplate
		{
			get { return solicitarTemplate; }
			set { solicitarTemplate = value; }
		}

		public string Template1
		{
			get { return template1; }
			set { template1 = value; }
		}

		public string Template2
		{
			get { return template2; }
			set { template2 = value; }
		}

        public byte[] bTemplate1
        {
            get { return templateBytes1; }
            set { templateBytes1 = value; }
        }

        public byte[] bTemplate2
        {
            get { return templateBytes2; }
            set { templateBytes2 = value; }
        }

        public bool TemplateString
        {
            get { return templateString; }
            set { templateString = value; }
        }

        public string Usuario
        {
            get { return usuario; }
            set { usuario = value; }
        }

        public byte Identificacao
        {
            get { return identificacao; }
            set { identificacao = value; }
        }

        public byte Verificacao
        {
            get { return verificacao; }
            set { verificacao = value; }
        }

        #endregion

        #region Métodos implementados

        public void SolicitarNovamente(EquipamentoInner inner)
        {
            // Math.Abs makes the order of the subtraction irrelevant. With AguardaRequisicao
            // stamped when the request was sent and a limit of 5, a check 3 s later polls again
            // and one 6 s later gives up.
            if (Math.Abs(inner.AguardaRequisicao.Subtract(DateTime.Now).TotalSeconds) < inner.biometria.DefinirTempoRequisicao())
            {
                inner.EstadoAtual = Comunicacao.Estados.SolicitarResposta.getInstance();
            }
            else
            {
                // The machine is finished before the error is raised, so the request is dropped
                // rather than polled again.
                Utils.FinalizarMaquina(inner);
                InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroSolicitarNovamenteReq, "Não recebeu a resposta da requisição.", "");
            }
        }

        public void FinalizarListaUsuarios(EquipamentoInner inner)
        {
            inner.EstadoAtual = Comunicacao.Estados.ManterConexao.getInstance();
            // The final flag is true because this call ends the listing; unlike the EstadoInner
            // method of the same name, the list is not cleared here.
            InterfaceBio.getInstance().RaiseListarUsuarios(inner.Numero, inner.biometria.ListaUsuarios, true);

            // Executando is released only when the machine runs in online mode.
            if (Maquina.getInstance().ModoOnline == true)
            {
                Maquina.getInstance().Executando = false;
            }
        }

        #endregion

        #region Métodos abstratos

        /// <summary>
        /// GerarRequisicao is called by EnviarRequisicao with inner.biometria.
        /// ConfigurarIdentificacaoVerificacao, NumeroUsuariosCadastrados and VersaoPlacaBio leave
        /// TratarRespostaDireta empty.
        /// </summary>
        public abstract byte[] GerarRequisicao(Biometria bio);
        public abstract void TratarRespostaRequisicao(EquipamentoInner inner);
        public abstract void TratarRespostaDireta(EquipamentoInner inner);

        #endregion
    }
}

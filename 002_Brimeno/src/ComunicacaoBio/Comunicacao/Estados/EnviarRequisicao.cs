/*
 * Singleton state that sends the pending biometric request to an inner. It stamps the wait
 * timestamps, moves the inner to Espera and creates the reader object on first use.
 * DefinirProximoEstado then chooses what follows. The state sends either the stored previous-model
 * request or inner.requisicao, and ValidarRetorno decides whether it runs again.
 */
using System;

using Brimeno.ComunicacaoBio.Entidades;

using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Enumeradores;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
	public class EnviarRequisicao : EstadoInner
	{
		#region Variaveis de controle
			private static EnviarRequisicao instance;
			// Module result for an unsupported biometrics type; a reader's own result 0 means
			// "not ready" and never reaches RaiseModulo, so 0 stands apart.
			private const byte BIOMETRIA_NAO_SUPORTADA = 0;
		#endregion

		#region Metodos

        public static EnviarRequisicao getInstance()
        {
            instance = instance ?? new EnviarRequisicao();
            return instance;
        }

		public override void Processar(Entidades.EquipamentoInner inner)
		{            
            byte data = 0;
			// AguardaRequisicao is the start time that SolicitarNovamente measures its timeout
			// from.
			inner.AguardaRequisicao = DateTime.Now;
			inner.AguardaComando = DateTime.Now;
            inner.TempoSolicitarRespostaBio = DateTime.Now;

			// Set before the send so a failed send can reset EstadoAtual to this state and retry.
			inner.EstadoAtual = Espera.getInstance();
			inner.EstadoAnterior = this;

            if(inner.biometria == null)
            { 
                // Firmware below 6 with TipoBiometria 1 gets no reader object. The machine is
                // finished, RaiseModulo reports it, and biometria stays null, so nothing is sent.
                if (inner.VersaoFirmware < 6 && inner.TipoBiometria == 1)
                {
                    Utils.FinalizarMaquina(inner);
                    InterfaceBio.getInstance().RaiseModulo(inner.Numero, "",
                            BIOMETRIA_NAO_SUPORTADA);
                }
                else
                {
                    // The reader object is looked up by a concatenated key: firmware 6 and type 2
                    // give "6" + Biometrico + "2". It is initialised once, and later calls reuse
                    // it.
                    inner.biometria = inner.objeto[inner.VersaoFirmware.ToString() + inner.Biometrico + inner.TipoBiometria];
                    inner.biometria.Inicializar();
                }
            }

            // Checked again because the unsupported branch leaves biometria null.
            if(inner.biometria != null)
            { 
                // Runs before the send; the previous-model branch below overrides its
                // ProximoEstado with SolicitarResposta.
                DefinirProximoEstado(inner);

			    inner.biometria.Requisitando = true;

                // While the reader model is still unknown, the stored previous-model request is
                // sent instead of the pending one; VerificaRequisicaoAntiga guarantees it exists.
                // Its reply is always polled, online too.
                if (inner.biometria.AguardandoModeloBio)
                {
                    inner.ProximoEstado = SolicitarResposta.getInstance();
                    VerificaRequisicaoAntiga();
                    this.retorno = Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.biometria.ComandoRequisicao(),
                                    requisicaoBioAntiga.GerarRequisicao(inner.biometria), data);
                    ValidarRetorno(retorno, inner, this);
                }
                else 
                {
                    this.retorno = Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.biometria.ComandoRequisicao(),
                                    inner.requisicao.GerarRequisicao(inner.biometria), data);
                    ValidarRetorno(retorno, inner, this);
                }
            }
		}

        /// <summary>
        /// The ten listed request types let the reader object choose the follow-up state; any other
        /// type polls next with SolicitarResposta.
        /// </summary>
        private void DefinirProximoEstado(EquipamentoInner inner)
        {
            switch (inner.TipoRequisicao)
            {
                case RequisicaoBiometrica.NumeroUsuariosCadastrados:
                case RequisicaoBiometrica.ListaUsuariosCadastradosASC:
                case RequisicaoBiometrica.ListaUsuariosCadastradosBCD:
                case RequisicaoBiometrica.TemplateUsuarioCadastrado:
                case RequisicaoBiometrica.ExcluirUsuario:
                case RequisicaoBiometrica.RegistrarUsuarioSensor:
                case RequisicaoBiometrica.UsuarioExiste:
                case RequisicaoBiometrica.IdentificarUsuario:
                case RequisicaoBiometrica.ReceberTemplateBiometrico:
                case RequisicaoBiometrica.InserirUsuario: inner.biometria.DefinirEstadoInner(inner);  break;
                default:
                    inner.ProximoEstado = SolicitarResposta.getInstance();
                    inner.EstadoAtual = Espera.getInstance();
                    break;
            }
        }

        #endregion
    }
}

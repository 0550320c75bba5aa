using System;

using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    /// <summary>
    /// Shared singleton, so it must hold no per-terminal data; all state lives on the
    /// EquipamentoInner passed in.
    /// </summary>
    public class MatchTemplate : EstadoInner
    {
        #region Variaveis de controle
			private static MatchTemplate instance;
		#endregion

		#region Metodos
        public static MatchTemplate getInstance()
        {
            instance = instance ?? new MatchTemplate();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            // The states are set before the send because ValidarRetorno overwrites EstadoAtual
            // with this state when the send fails; an unknown module key then ends in Espera.
            inner.EstadoAtual = Espera.getInstance();
            if (inner.biometria == null)
                inner.biometria = inner.objeto[inner.VersaoFirmware.ToString() + inner.Biometrico + inner.TipoBiometria];
            inner.biometria.Comando = 123;
            inner.AguardaRequisicao = DateTime.Now;

            byte data = 0;

            inner.ProximoEstado = SolicitarResposta.getInstance();
            inner.EstadoAnterior = this;

            ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(
                inner.Numero, inner.biometria.Comando, Utils.FormarTemplate(inner.requisicao.Template1), data), inner, this);
        }
		#endregion
    }
}

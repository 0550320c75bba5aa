/*
 * Sends the prepared packet (ComandoEnvio, PacoteEnvio) to one device and then waits for its reply
 * before the process finishes.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class EnviarAjusteBio : EstadoInner
    {
        private static EnviarAjusteBio instance;

        public static EnviarAjusteBio getInstance()
        {
            instance = instance ?? new EnviarAjusteBio();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            const byte posicao = 0;

            // The states are set before sending, so ValidarRetorno finds the wait-then-finish path
            // and this state as the previous one. AguardaComando records when the wait began.
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = FinalizarProcesso.getInstance();
            inner.EstadoAnterior = this;
            inner.AguardaComando = DateTime.Now;

            this.ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.ComandoEnvio, inner.PacoteEnvio, posicao), inner, this);
        }
    }
}

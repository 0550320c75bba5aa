/*
 * State that records when a command was sent, sends inner.Comando with PacoteEnvio, and leaves the
 * device waiting in Espera with EstadoTratarEnvioComando next.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class EnviarComando : EstadoInner
    {
        private static EnviarComando instance;

        public static EnviarComando getInstance()
        {
            instance = instance ?? new EnviarComando();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.AguardaComando = DateTime.Now;
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = EstadoTratarEnvioComando.getInstance();
            // The states are set before EnviarDados runs, so they are already in place when its
            // result reaches ValidarRetorno.
            ValidarRetorno(Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, inner.Comando, inner.PacoteEnvio, 0), inner, this);
        }
    }
}

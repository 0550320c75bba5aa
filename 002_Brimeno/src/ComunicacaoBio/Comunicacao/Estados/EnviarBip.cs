/*
 * Singleton state that sends command 8 with no payload, then waits in Espera before moving on to
 * MensagemPadrao.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class EnviarBip : EstadoInner
    {
        private static EnviarBip instance;
        public static EnviarBip getInstance()
        {
            instance = instance ?? new EnviarBip();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            byte comando = 8;
            // Both states are set before the send so ValidarRetorno can put this state back as
            // EstadoAtual when the send fails.
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = MensagemPadrao.getInstance();
            this.retorno = Maquina.getInstance().comunicacao.EnviarDados(inner.Numero, comando);
            ValidarRetorno(retorno, inner, this);
        }
    }
}

/*
 * Asks an inner for its firmware. It parks the inner in Espera, with TratarFirmware queued as the
 * next state and itself as the previous one, then passes the result of ReceberDados (command 0xfa,
 * reply size 0x10) to ValidarRetorno.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class SolicitarFirmware : EstadoInner
    {
        static SolicitarFirmware instance;
        byte comando = 0xfa;

        public static SolicitarFirmware getInstance()
        {
            instance = instance == null ? new SolicitarFirmware() : instance;
            return instance;
        }
        public override void Processar(EquipamentoInner inner)
        {
            // The three states are assigned before the receive call, so they are already in place
            // when ValidarRetorno runs.
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = TratarFirmware.getInstance();
            inner.EstadoAnterior = this;
            ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, comando, 0x10), inner, this);
        }


    }
}

/*
 * State whose Processar does nothing, so a device placed in it stays there until other code
 * changes its state.
 */
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class PingOnline : EstadoInner
    {
        private static PingOnline instance;

        public static PingOnline getInstance()
        {
            instance = instance ?? new PingOnline();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
        }
    }
}

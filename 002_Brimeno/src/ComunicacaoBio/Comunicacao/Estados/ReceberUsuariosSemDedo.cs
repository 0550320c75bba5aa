/*
 * Equipment state that is handed out as one shared instance, and whose Processar does nothing.
 */
using Brimeno.ComunicacaoBio.Biometria.Usuarios;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class ReceberUsuariosSemDedo : EstadoInner
    {
        static ReceberUsuariosSemDedo instance;

        public static ReceberUsuariosSemDedo getInstance()
        {

            // The instance is created on the first call, and the same object is returned on every
            // later call.
            instance = instance ?? new ReceberUsuariosSemDedo();

            return instance;

        }

        public override void Processar(Entidades.EquipamentoInner inner)
        {
        }
    }
}

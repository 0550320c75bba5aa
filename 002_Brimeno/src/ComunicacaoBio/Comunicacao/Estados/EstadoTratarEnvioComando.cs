/*
 * A single state object, shared by all inners, finishes a command send by returning the inner to
 * ManterConexao and raising the OK event with the inner's number and command.
 */
#region

using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.Inner.Interface;
using Brimeno.Inner.ComunicacaoBio.Entidades;
using Brimeno.Inner.Interface;

#endregion

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class EstadoTratarEnvioComando : EstadoInner
    {
        private static EstadoTratarEnvioComando instance;
        public static EstadoTratarEnvioComando getInstance()
        {
            instance = instance ?? new EstadoTratarEnvioComando();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            // The state is switched first so the next machine pass doesn't run this state again.
            inner.EstadoAtual = ManterConexao.getInstance();
            InterfaceBio.getInstance().RaiseOK(inner.Numero, inner.Comando);
        }
    }
}

/*
 * State that ends a request by returning the device to ManterConexao and raising
 * RaiseFinalizadoComSucesso with the device number and 1; the state changes before the event is
 * raised.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class FinalizarProcesso : EstadoInner
    {
        private static FinalizarProcesso instance;

        public static FinalizarProcesso getInstance()
        {
            instance = instance ?? new FinalizarProcesso();
            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.EstadoAtual = ManterConexao.getInstance();
            InterfaceBio.getInstance().RaiseFinalizadoComSucesso(inner.Numero, 1);
        }
    }
}

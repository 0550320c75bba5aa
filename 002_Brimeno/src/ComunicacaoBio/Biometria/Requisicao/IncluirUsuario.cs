/*
 * Handles the reply to an insert-user request: a nonzero status byte ends the machine's process
 * and raises IncluirUsuario with the device number, status and user, while a zero status asks the
 * device again.
 */
using System.Threading;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class IncluirUsuario : AbstractRequisicao
    {
        public override byte[] GerarRequisicao(Biometria bio) {
            return null;
        }

        public override void TratarRespostaDireta(EquipamentoInner inner) { }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // The status sits at byte 0 for the type checked here and at byte 1 for every other
            // biometria.
            byte resposta = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            if (resposta != 0)
            {
                RequisicaoInserirUsuario(inner, resposta);
                Thread.Sleep(20);
            }
            else {
                SolicitarNovamente(inner);
            }
        }     

        private void RequisicaoInserirUsuario(EquipamentoInner inner, byte resultado) {
            Utils.FinalizarMaquina(inner);
            InterfaceBio.getInstance().RaiseIncluirUsuario(inner.Numero, resultado, inner.requisicao.Usuario);
        }
    }
}

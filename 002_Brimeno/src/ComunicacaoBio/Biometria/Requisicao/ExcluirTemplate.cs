/*
 * Deletes a user on the reader using request type 21, built as the reader's blank request with the
 * card filled in. Only the reply after the request is handled; the direct-reply hook does nothing.
 * A non-zero status finishes the machine and raises the exclusion event with that status, and a
 * zero status asks again.
 */
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class ExcluirTemplate : AbstractRequisicao
    {
        public ExcluirTemplate() {
            Tipo = 21;
        }

        public override byte[] GerarRequisicao(Biometria bio)
        {
            byte[] pacote = bio.MontarRequisicao(Tipo);
            bio.MontarUsuario(ref pacote, bio.PosicaoInicial, this.Usuario);
            return pacote;
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
            
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // BiometriaNitgenAntiga replies carry the status at byte 0; other readers carry it at
            // byte 1.
            byte resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            if (inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1] != 0)
            {
                RequisicaoExcluirUsuario(inner, resultado);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        private void RequisicaoExcluirUsuario(EquipamentoInner inner, byte resultado)
        {
            Utils.FinalizarMaquina(inner);
            Comunicacao.InterfaceBio.getInstance().RaiseExcluirUsuario(inner.Numero, resultado, inner.requisicao.Usuario);
        }
    }
}

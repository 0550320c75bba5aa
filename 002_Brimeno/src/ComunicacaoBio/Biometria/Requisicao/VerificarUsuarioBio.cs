/*
 * Asks whether a card is enrolled on the reader, using request type 0x1e (30) built the same way
 * as the other requests. Any non-zero reply status ends the exchange and is reported through
 * RaiseVerificacao, while a zero status repeats the request. The direct-reply hook does nothing.
 */
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria.Usuarios;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class VerificarUsuarioBio : AbstractRequisicao
    {
        public VerificarUsuarioBio()
        {
            this.Tipo = 0x1e;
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
            // The status is byte 0 for BiometriaNitgenAntiga and byte 1 for other readers.
            byte Resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            if (Resultado != 0)
            {
                this.RequisicaoUsuarioExiste(inner, Resultado);
            }
            else
            {
                this.SolicitarNovamente(inner);
            }
        }

        private void RequisicaoUsuarioExiste(EquipamentoInner inner, byte resultado)
        {
            Utils.FinalizarMaquina(inner);
            Comunicacao.InterfaceBio.getInstance().RaiseVerificacao(inner.Numero, resultado);
        }
    }
}

/*
 * Builds the identify request of type 0x1F through the given Biometria and handles its reply. A
 * nonzero result byte in the inner's Pacote leads to Utils.FinalizarMaquina, turns the following
 * bytes into a card number and raises the identification event. A zero result calls
 * SolicitarNovamente. Direct replies do nothing.
 */
#region

using System;
using Brimeno.ComunicacaoBio.Biometria;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.Inner.ComunicacaoBio.Entidades;

#endregion

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class IdentificarUsuarioBio : AbstractRequisicao
    {
        public IdentificarUsuarioBio()
        {
            Tipo = 0x1F;
        }
        public override byte[] GerarRequisicao(Biometria bio)
        {
            return bio.MontarRequisicao(Tipo);
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // For BiometriaNitgenAntiga the result is at index 0 and the card bytes start at 1;
            // for any other Biometria both shift by one, so the result is at 1 and the card starts
            // at 2.
            var resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];

            var posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
            
            if (resultado != 0x00)
            {
                RequisicaoIdentificarUsuario(inner, resultado, posicao);
            }
            else
            {
                SolicitarNovamente(inner);                
            }
        }        

        private void RequisicaoIdentificarUsuario(EquipamentoInner inner, byte resultado, int posicao)
        {
            // The machine is finalized before the event is raised.
            Utils.FinalizarMaquina(inner);
            String numero = inner.biometria.FormarCartao(inner, posicao);
            InterfaceBio.getInstance().RaiseIdentificacao(inner.Numero, resultado, numero);
        }
    }
}

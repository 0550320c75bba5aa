/*
 * Builds the type-61 biometric settings request and handles the device's reply to it.
 * GerarRequisicao takes the frame from Biometria.MontarRequisicao and fills it from
 * PosicaoInicial, copying bio.Ajustes in from that position, so Ajustes must fit inside the frame.
 * A non-zero reply status ends the exchange through Utils.FinalizarMaquina and raises the settings
 * event, and zero repeats the request.
 */
using System;
using System.Linq;

using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class AjustesBio : AbstractRequisicao
    {
        public AjustesBio()
        {
            Tipo = 61;
        }

        public override byte[] GerarRequisicao(Biometria bio)
        {
            byte[] retorno = bio.MontarRequisicao(Tipo);
            retorno[bio.PosicaoInicial] = SolicitarTemplate;

            Array.Copy(bio.Ajustes, 0, retorno, bio.PosicaoInicial, bio.Ajustes.Length);

            return retorno;
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // The status byte is index 0 on BiometriaNitgenAntiga and index 1 on other models.
            byte resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];

            if (resultado != 0)
            {
                RequisicaoUsuarioExiste(inner, resultado);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        private void RequisicaoUsuarioExiste(EquipamentoInner inner, byte resultado)
        {
            Utils.FinalizarMaquina(inner);
            InterfaceBio.getInstance().RaiseAjustes(inner.Numero,resultado);
            
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
           
        }
    }
}

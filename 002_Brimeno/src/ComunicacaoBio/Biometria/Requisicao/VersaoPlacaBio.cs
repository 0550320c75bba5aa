/*
 * Requests the biometric board's version. A confirmed reply is turned into a string by the reader
 * object's FormarVersao, starting at the payload offset, and raised with RaiseVersaoModulo. A zero
 * status polls again through SolicitarNovamente.
 */
using System;

using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class VersaoPlacaBio : AbstractRequisicao
    {
		#region Construtores

		public VersaoPlacaBio()
		{
            Tipo = 2;
		}

		#endregion

        #region Metodos Implementados

        public override byte[] GerarRequisicao(Biometria bio)
        {
            return bio.MontarRequisicao(Tipo);
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {

        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // BiometriaNitgenAntiga puts the status at index 0 and the payload at 1; other readers
            // put them at 1 and 2.
            byte resposta = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
            //se a requisição que está pendente é de versão da placa e se a resposta foi uma confirmação
            if (resposta != 0)
            {
                RequisicaoVersaoPlacaFim(inner, posicao);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        #endregion

        #region Metodos Proprios

        private void RequisicaoVersaoPlacaFim(EquipamentoInner inner, int posicao)
        {
            // Any exception while forming the version still finishes the machine. It then raises
            // ErroRequisicaoVersaoPF with the exception message as detail, so a malformed reply
            // ends the request instead of leaving it open.
            try
            {
                string versao = inner.biometria.FormarVersao(inner, posicao);
                Utils.FinalizarMaquina(inner);
                InterfaceBio.getInstance().RaiseVersaoModulo(inner.Numero, versao);
            }
            catch (Exception ex)
            {
                Utils.FinalizarMaquina(inner);
                InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroRequisicaoVersaoPF,
                    "Erro ao requisitar versão placa bio ", ex.Message);
            }
        }
        #endregion
    }
}

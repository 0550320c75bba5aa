/*
 * Asks the reader how many users are enrolled. Once the reply's status byte confirms, it raises
 * the count through InterfaceBio; an unconfirmed reply is polled again.
 */
using System;

using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class NumeroUsuariosCadastrados : AbstractRequisicao
    {
		#region Construtores

		public NumeroUsuariosCadastrados()
		{
            Tipo = 3;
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
            //Se a requisição que esta pendente é de quantidade de usuários cadastrados e se a resposta foi uma confirmação
            byte resposta = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            // The status is at index 0 and the count at 1 for BiometriaNitgenAntiga; other readers
            // shift both by one.
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
			if (resposta != 0)
			{
                RequisicaoNumeroUsuariosCadastrados(inner, posicao);
			}
			else
			{
                SolicitarNovamente(inner);
			}
		}

		#endregion

		#region Metodos Proprios

		private void RequisicaoNumeroUsuariosCadastrados(EquipamentoInner inner, int posicao)
		{
			//tratar a resposta
			byte[] quantidade = new byte[2];
            // The count is two big-endian bytes at posicao. Reversing them lets BitConverter read
            // it on a little-endian host: 0x01 0x2C becomes 0x2C 0x01 and reads as 300.
            Array.Copy(inner.Pacote, posicao, quantidade, 0, 2);
            Array.Reverse(quantidade);
            // ToInt16 reads the pair as a signed value, so the reported range tops out at 32767.
            Utils.FinalizarMaquina(inner);
			//retornar evento com o numero de usuarios cadastrados
            InterfaceBio.getInstance().RaiseQuantidadeUsuarios(inner.Numero, BitConverter.ToInt16(quantidade, 0));
		}
		#endregion
    }
}

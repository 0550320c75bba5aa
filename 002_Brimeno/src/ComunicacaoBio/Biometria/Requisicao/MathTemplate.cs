/*
 * Handles a template-match request: the request packet is built from Template1, and the reply's
 * result byte decides whether the job ends with a match event or the request is sent again.
 */
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
	public class MathTemplate : AbstractRequisicao
	{
		public override byte[] GerarRequisicao(Biometria bio)
		{
			return Utils.FormarTemplate(this.Template1);
		}

		public override void TratarRespostaDireta(EquipamentoInner inner)
		{
			
		}
		
		public override void TratarRespostaRequisicao(EquipamentoInner inner)
		{
			// For BiometriaNitgenAntiga the result byte is at index 0; for any other reader it is
			// at index 1.
			byte resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
			int indexRetorno = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
			
			// Zero goes to SolicitarNovamente; any nonzero value finalizes the machine and is
			// passed on unchanged as the match result.
			if ( resultado != 0 ){
				RequisicaoMatchTemplate(inner, resultado);
			}else{
				SolicitarNovamente(inner);				
			}
		}
		
		void RequisicaoMatchTemplate(EquipamentoInner inner, byte resultado){
			Utils.FinalizarMaquina(inner);
			InterfaceBio.getInstance().RaiseMachTemplate(inner.Numero, resultado);
		}
	}
}

/*
 * Polls a reply. It sleeps for the delay DefinirTempoRespostaRequisicao gives for the current
 * request type. It then asks to receive a reply with ComandoResposta and TamanhoRequisicao bytes,
 * with Espera and then TratarResposta next and itself kept as EstadoAnterior.
 */
using System.Threading;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    public class SolicitarResposta : EstadoInner
    {
        private static SolicitarResposta instance = null;

        public static SolicitarResposta getInstance()
        {
            if (instance == null)
            {
                instance = new SolicitarResposta();
            }

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            inner.biometria.TempoRespostaRequisicaoBio  = inner.biometria.DefinirTempoRespostaRequisicao(inner.requisicao.Tipo);
            // Blocks the calling thread; a BiometriaCama request of type 21 waits 55 ms.
            Thread.Sleep(inner.biometria.TempoRespostaRequisicaoBio); 
            
            inner.EstadoAtual = Espera.getInstance();
            inner.ProximoEstado = TratarResposta.getInstance();
            inner.EstadoAnterior = this;
            ValidarRetorno(Maquina.getInstance().comunicacao.ReceberDados(inner.Numero, inner.biometria.ComandoResposta, inner.biometria.TamanhoRequisicao()), inner, this);
        }
    }
}

using System;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Biometria;

namespace Brimeno.ComunicacaoBio.Comunicacao.Estados
{
    /// <summary>
    /// Lazily created singleton. The check is not locked, so first use from several threads can
    /// build more than one instance.
    /// </summary>
    class TratarResposta : EstadoInner
    {
        private static TratarResposta instance = null;

        public static TratarResposta getInstance()
        {
            if (instance == null)
            {
                instance = new TratarResposta();
            }

            return instance;
        }

        public override void Processar(EquipamentoInner inner)
        {
            if (inner.Pacote != null)
            {
                // Any received packet restarts the reply timer.
                inner.TempoSolicitarRespostaBio = DateTime.Now;
                // While a model reply from an older board is still pending, the packet goes to the
                // old-board handler instead of the current request; only EnviarRequisicao sends
                // that model request, so replies to an insert or a match go to their request.
                if (inner.biometria.AguardandoModeloBio && inner.EstadoProcesso is EnviarRequisicao)
                {
                    VerificaRequisicaoAntiga();
                    requisicaoBioAntiga.TratarRequisicao(inner);
                }
                else
                {
                    inner.requisicao.TratarRespostaRequisicao(inner);
                }
            }
        }
    }
}

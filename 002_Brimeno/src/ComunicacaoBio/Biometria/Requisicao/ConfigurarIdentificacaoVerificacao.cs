/*
 * Sets the reader's identification and verification modes. The request frame carries the two flag
 * bytes, and a confirmed reply reports its one-byte result through RaiseConfiguracao.
 */
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class ConfigurarIdentificacaoVerificacao : AbstractRequisicao
    {
        #region Construtores

        public ConfigurarIdentificacaoVerificacao()
        {
            Tipo = 60;
        }

        #endregion

        #region Metodos Implementados

        public override byte[] GerarRequisicao(Biometria bio)
        {
            byte[] requisicao;
            requisicao = bio.MontarRequisicao(Tipo);
            // The base frame from MontarRequisicao must reach at least PosicaoInicial + 1, since
            // both flags are written into it in place.
            requisicao[bio.PosicaoInicial] = this.Identificacao;
            requisicao[bio.PosicaoInicial + 1] = this.Verificacao;
            return requisicao;
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // BiometriaNitgenAntiga replies have the status at index 0 and the payload at 1; other
            // readers shift both by one.
            byte resposta = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
            //se a requisição que esta pendente for de configuração e se a resposta foi uma confirmação
            if (resposta != 0)
            {
                RequisicaoConfigurarIdentificacaoBio(inner, posicao);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        #endregion

        #region Metodos Proprios

        private void RequisicaoConfigurarIdentificacaoBio(EquipamentoInner inner, int posicao)
        {
            Utils.FinalizarMaquina(inner);
            // The payload byte at posicao is passed unchanged as the configuration result, after
            // the machine has been finished.
            InterfaceBio.getInstance().RaiseConfiguracao(inner.Numero, inner.Pacote[posicao]);
        }

        #endregion
    }
}

/*
 * Request of type 0x01 that asks the reader for its model, with two reply paths.
 * TratarRespostaRequisicao reads a result byte and an ASCII model, finishes the machine and raises
 * RaiseModulo. TratarRequisicao serves older boards while AguardandoModeloBio is set: it maps the
 * model code through a table to set Light, clears the wait flag and resumes the process state. A
 * zero result in either path makes SolicitarNovamente ask again.
 */
using System.Collections.Generic;
using Brimeno.ComunicacaoBio.Biometria.Requisicao;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class ModeloBio : AbstractRequisicao
    {
        /// <summary>
        /// Maps a model code to the light flag; codes not listed count as not light.
        /// </summary>
        IDictionary<byte, bool> light = new Dictionary<byte, bool>();

        public ModeloBio()
        {
            // Type 0x01 goes into byte 1 of the request frame and selects the reply delay.
            this.Tipo = 0x01;
            CarregarDicionario();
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
            // BiometriaNitgenAntiga replies lack the leading byte, so the result and the model sit
            // one byte earlier.
            byte resultado = inner.Pacote[(inner.biometria is BiometriaNitgenAntiga) ? 0 : 1];

            int posicao = (inner.biometria is BiometriaNitgenAntiga) ? 1 : 2;

            if (resultado != 0)
            {
                RequisicaoModeloPlacaFim(inner, posicao, resultado);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        public void TratarRequisicao(EquipamentoInner inner)
        {
            // Old-board replies put the result at byte 0 and the model code at byte 1.
            byte resultado = inner.Pacote[0];
            int posicao = 1;
            if (resultado != 0)
            {
                RequisicaoModeloPlacaFimAntigas(inner, posicao);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        private void RequisicaoModeloPlacaFim(EquipamentoInner inner, int posicao, byte resultado)
        {
            try
            {
                string modelo = inner.biometria.FormarModelo(inner, posicao);
                // The machine is finished before the event is raised, on success and on failure
                // alike.
                Utils.FinalizarMaquina(inner);
                InterfaceBio.getInstance().RaiseModulo(inner.Numero, modelo, resultado);
            }
            catch (System.Exception ex)
            {
                Utils.FinalizarMaquina(inner);
                InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroRequisicaoModeloPF, "Erro ao requisitar modelo placa fim ", ex.Message);
            }
        }

        private void RequisicaoModeloPlacaFimAntigas(EquipamentoInner inner, int posicao)
        {
            try
            {
                // Only result 1 reads the model; other nonzero results leave the state and the
                // wait flag as they are, so TratarResposta keeps routing replies here.
                if (inner.Pacote[0] == 1)
                {
                    ExtrairModeloBio(inner, posicao);
                    // Resumes the interrupted process state, such as EnviarRequisicao.
                    inner.EstadoAtual = inner.EstadoProcesso;
                }
                else
                {
                }
            }
            catch (System.Exception ex)
            {
                InterfaceBio.getInstance().RaiseErro(inner.Numero, Brimeno.Inner.ComunicacaoBio.Entidades.ErrosComunicacaoBio.ErroRequisicaoModeloPFAntiga, "Erro ao requisitar modelo placa fim antiga ", ex.Message);
            }
        }

        private void ExtrairModeloBio(EquipamentoInner inner, int posicao)
        {
            try
            {
                // An unknown model code throws KeyNotFoundException, and the catch treats it as
                // not light; either way the model is known and the wait ends.
                inner.biometria.Light = light[inner.Pacote[posicao]];
                inner.biometria.AguardandoModeloBio = false;
            }
            catch (System.Exception)
            {
                inner.biometria.Light = false;
                inner.biometria.AguardandoModeloBio = false;
            }
        }

        private void CarregarDicionario()
        {
            light.Add(1, true);
            light.Add(2, true);
            light.Add(4, false);

            light.Add(80, false);
            light.Add(82, false);
            light.Add(83, true);

            light.Add(48, true);
            light.Add(64, true);

            light.Add(51, false);
            light.Add(52, false);
            light.Add(96, false);
        }
    }
}

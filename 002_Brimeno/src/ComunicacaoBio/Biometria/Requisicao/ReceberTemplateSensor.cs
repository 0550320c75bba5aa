/*
 * Builds the request that asks the biometric module for a template captured on its sensor, and
 * interprets the reply. The status byte is at index 0 for BiometriaNitgenAntiga and at index 1 for
 * other modules, with a big-endian two-byte size right after it. A status of 1 stores that size in
 * TamanhoPacoteReceber and moves the state machine to ReceberTemplateSensorBio, with
 * TratarTemplateSensor as the following state.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class ReceberTemplateSensor : AbstractRequisicao
    {
        public ReceberTemplateSensor()
        {
            // Tipo is the command code that GerarRequisicao hands to Biometria.MontarRequisicao.
            Tipo = 0x21;
        }

        public override byte[] GerarRequisicao(Biometria bio)
        {
            return bio.MontarRequisicao(Tipo);
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            byte resposta = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;

            // A zero status goes to SolicitarNovamente; any other status, failures included, goes
            // through RequisicaoReceberTemplateBiometrico.
            if (resposta != 0x00)
            {
                RequisicaoReceberTemplateBiometrico(inner, resposta, posicao);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
            byte resposta = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
            // Only status 1 is acted on here; any other status leaves both states unchanged.
            if (resposta == 0x01)
            {
                byte[] tamanho = new byte[2];
                Array.Copy(inner.Pacote, posicao, tamanho, 0, 2);
                // Reversing before ToInt16 reads the size as big-endian on a little-endian host,
                // so bytes 0x01 0x90 become 400; values from 0x8000 upwards read as negative.
                Array.Reverse(tamanho);

                inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(tamanho, 0);

                inner.EstadoAtual = Brimeno.ComunicacaoBio.Comunicacao.Estados.ReceberTemplateSensorBio.getInstance();
                inner.ProximoEstado = Brimeno.ComunicacaoBio.Comunicacao.Estados.TratarTemplateSensor.getInstance();
            }
        }

        private void RequisicaoReceberTemplateBiometrico(EquipamentoInner inner, byte resultado, int posicao)
        {
            if (resultado == 1)
            {
                byte[] tamanho = new byte[2];
                Array.Copy(inner.Pacote, posicao, tamanho, 0, 2);

                Array.Reverse(tamanho);

                inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(tamanho, 0);

                inner.EstadoAtual = Brimeno.ComunicacaoBio.Comunicacao.Estados.ReceberTemplateSensorBio.getInstance();
                inner.ProximoEstado = Brimeno.ComunicacaoBio.Comunicacao.Estados.TratarTemplateSensor.getInstance();
            }
            else
            {
                // A status other than 0 or 1 ends the exchange and reports that status together
                // with the raw packet.
                Utils.FinalizarMaquina(inner);
                Brimeno.ComunicacaoBio.Comunicacao.InterfaceBio.getInstance().RaiseTemplateSensor(inner.Numero, resultado, inner.Pacote);
            }
        }
    }
}

/*
 * Requests a user's fingerprint templates with type 0x14 (20), built like the other requests. A
 * status of 1 is followed by the big-endian size of the template packet to come; that size goes
 * into TamanhoPacoteReceber, and the inner moves to ReceberUsuarioBio to read that many bytes. In
 * the reply to the request, any other non-zero status ends the exchange and reports it with an
 * empty template list, while zero repeats the request.
 */
using System;
using Brimeno.ComunicacaoBio.Entidades;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class SolicitarTemplate : AbstractRequisicao
    {
        public SolicitarTemplate() {
            this.Tipo = 0x14;
        }

        public override byte[] GerarRequisicao(Biometria bio)
        {
            byte[] pacote = bio.MontarRequisicao(Tipo);
            bio.MontarUsuario(ref pacote, bio.PosicaoInicial, this.Usuario);
            return pacote;
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
            byte Resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            // For BiometriaNitgenAntiga the status is byte 0 and the size is in bytes 1 and 2; for
            // other readers both shift up by one.
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
            if (Resultado == 1)
            {
                byte[] Tamanho = new byte[2];
                Array.Copy(inner.Pacote, posicao, Tamanho, 0, 2);
                Array.Reverse(Tamanho);
                // Unlike the reply-to-request path, this path takes the size as sent, with no 844
                // fallback; bytes 0x03 0x4C give 844.
                inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(Tamanho, 0);
                inner.EstadoAtual = Comunicacao.Estados.ReceberUsuarioBio.getInstance();
            }
        }


        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {     
            byte Resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;
            if (Resultado != 0)
            {
                this.RequisicaoTemplateUsuarioCadastrado(inner, Resultado, posicao);
            }
            else
            {
                this.SolicitarNovamente(inner);
            }
        }

        private void RequisicaoTemplateUsuarioCadastrado(EquipamentoInner inner, byte resultado, int posicao)
        {
            if (resultado == 1)
            {
                byte[] Tamanho = new byte[2];
                Array.Copy(inner.Pacote, posicao, Tamanho, 0, 2);
                Array.Reverse(Tamanho);
                // A zero high byte (Tamanho[1] after the reverse) falls back to 844, the full
                // emulated template packet of card, two templates and date.
                inner.biometria.TamanhoPacoteReceber = Tamanho[1] != 0 ? BitConverter.ToInt16(Tamanho, 0) : 844;
                inner.EstadoAtual = Comunicacao.Estados.ReceberUsuarioBio.getInstance();
            }
            else
            {
                Utils.FinalizarMaquina(inner);
                Comunicacao.InterfaceBio.getInstance().RaiseTemplateUsuario(inner.Numero, resultado, inner.requisicao.Usuario, new String[0]);
            }
        }
    }
}

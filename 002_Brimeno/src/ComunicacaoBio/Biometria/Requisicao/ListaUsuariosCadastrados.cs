/*
 * Requests the list of registered users one page at a time and starts receiving each page. The
 * page number comes from bio.PacoteSolicitado, and each accepted reply advances it by one, so
 * consecutive requests walk the pages in order. A reply carries a status byte, then a page number,
 * the page count and a two-byte payload size. An accepted reply hands the inner to
 * ReceberListaUsuario, with TratarListaUsuarios queued as the next state.
 */
using System;
using System.Linq;

using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class ListaUsuariosCadastrados : AbstractRequisicao
    {
        public ListaUsuariosCadastrados()
        {
            Tipo = 11;
        }

        public override byte[] GerarRequisicao(Biometria bio)
        {
            byte[] retorno = bio.MontarRequisicaoListaUsuariosBio();
            retorno[bio.PosicaoInicial] = bio.PacoteSolicitado;
            return retorno;
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // On BiometriaNitgenAntiga the reply layout starts one byte earlier: the status is at
            // 0 and the data starts at 1, against 1 and 2 on other models.
            byte resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;


            if (resultado != 0)
            {
                RequisicaoListaUsuariosCadastrados(inner, resultado, posicao);
            }
            else
            {
                SolicitarNovamente(inner);
            }
        }

        /// <summary>
        /// Decodes the same way as the requisition path but skips the page-count check. Any status
        /// other than 1 leaves the state untouched.
        /// </summary>
        public override void TratarRespostaDireta(Entidades.EquipamentoInner inner)
        {
            byte resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ? 0 : 1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;


            if (resultado == 1)
            {
                inner.biometria.ListaUsuarios.Clear();
                inner.biometria.PacoteSolicitado += 1;
                inner.biometria.UltimoPacoteLista = inner.Pacote[posicao + 1];
                byte[] auxiliar = new byte[2];
                // The size arrives high byte first, and reversing it lets BitConverter read it on
                // a little-endian host, so 0x01 0x2C gives 300.
                Array.Copy(inner.Pacote, posicao + 2, auxiliar, 0, 2);
                Array.Reverse(auxiliar);

                inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(auxiliar, 0);
                inner.EstadoAtual = ReceberListaUsuario.getInstance();
                inner.ProximoEstado = TratarListaUsuarios.getInstance();
            }
        }

        /// <summary>
        /// Accepts the page while PacoteSolicitado is at most the reported count plus one. With a
        /// count of 3, requested numbers up to 4 proceed and 5 finishes the list. Any status other
        /// than 1 also finishes it.
        /// </summary>
        private void RequisicaoListaUsuariosCadastrados(EquipamentoInner inner, byte resultado, int posicao)
        {
            if (resultado == 1)
            {
                if (inner.biometria.PacoteSolicitado <= (inner.Pacote[posicao + 1] + 1))
                {
                    inner.biometria.ListaUsuarios.Clear();
                    inner.biometria.PacoteSolicitado += 1;
                    inner.biometria.UltimoPacoteLista = inner.Pacote[posicao + 1];
                    byte[] auxiliar = new byte[2];
                    Array.Copy(inner.Pacote, posicao + 2, auxiliar, 0, 2);
                    Array.Reverse(auxiliar);
                    
                    inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(auxiliar, 0);
                    inner.EstadoAtual = ReceberListaUsuario.getInstance();
                    inner.ProximoEstado = TratarListaUsuarios.getInstance();
                }
                else
                {
                    FinalizarListaUsuarios(inner);
                }
            }
            else
            {
                FinalizarListaUsuarios(inner);
            }
        }
    }
}

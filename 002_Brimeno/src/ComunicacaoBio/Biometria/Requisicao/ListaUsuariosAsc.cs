/*
 * Fetches the device's registered-user list one packet at a time. After each reply it either
 * prepares the next packet or finishes. GerarRequisicao stamps bio.PacoteSolicitado into the
 * request, and the reply handler increments that counter and sets how many bytes to receive, so
 * repeated rounds walk through the packets in order.
 */
using System;
using Brimeno.ComunicacaoBio.Comunicacao.Estados;
using Brimeno.ComunicacaoBio.Entidades;
using Brimeno.ComunicacaoBio.Comunicacao;

namespace Brimeno.ComunicacaoBio.Biometria.Requisicao
{
    public class ListaUsuariosAsc:AbstractRequisicao
    {
      
        public ListaUsuariosAsc()
        {
            this.Tipo = 10;
         }

        public override byte[] GerarRequisicao(Brimeno.ComunicacaoBio.Biometria.Biometria bio)
        {
            byte[] requisicao = bio.MontarRequisicaoListaUsuariosBio();
            // Byte PosicaoInicial (2 for the reader class above) carries the packet number being
            // requested.
            requisicao[bio.PosicaoInicial] = bio.PacoteSolicitado;

            return requisicao;
        }

        public override void TratarRespostaRequisicao(EquipamentoInner inner)
        {
            // For the subclass tested here, the result code is byte 0 and the data starts at byte
            // 1; for other readers both sit one byte later. A result of 0 asks again, and any
            // other result goes on.
            byte resultado = inner.Pacote[inner.biometria is BiometriaNitgenAntiga ?0 :1];
            int posicao = inner.biometria is BiometriaNitgenAntiga ? 1 : 2;

            if (resultado != 0)
            {
                this.RequisicaoListaUsuariosCadastrados(inner, resultado, posicao);
            }
            else
            {
                this.SolicitarNovamente(inner);
            }
        }

        private void RequisicaoListaUsuariosCadastrados(EquipamentoInner inner, byte resultado, int posicao)
        {

           
            // With result 1, the byte after the result is compared with PacoteSolicitado, and
            // while the request has not passed it another packet is fetched. Example in the
            // standard layout: posicao 2 becomes 3, Pacote[3] = 3 and PacoteSolicitado 1 becomes
            // 2. The size is then read from Pacote[4..5], and UltimoPacoteLista becomes Pacote[3].
            if (resultado == 1)
            {
                //Recebe primeiro pacote, deixa pronto para enviar o seguinte
                if (inner.biometria.PacoteSolicitado<=inner.Pacote[++posicao])
                {
                    inner.biometria.PacoteSolicitado += 1;

                    byte[] arrTamanhoPacote = new byte[2];

                    // The second pre-increment moves to the two size bytes. Reversed, they are
                    // read as a big-endian value that sets how many bytes ReceberListaUsuario asks
                    // for.
                    Array.Copy(inner.Pacote, ++posicao, arrTamanhoPacote, 0, 2);
                    Array.Reverse(arrTamanhoPacote);

                    inner.biometria.TamanhoPacoteReceber = BitConverter.ToInt16(arrTamanhoPacote, 0);

                    inner.EstadoAtual = ReceberListaUsuario.getInstance();
                    inner.ProximoEstado = TratarListaUsuarios.getInstance();
                    // Steps back to the byte the comparison used, so UltimoPacoteLista keeps that
                    // value.
                    inner.biometria.UltimoPacoteLista = inner.Pacote[--posicao];
                }

                    // Recebe último pacote verifica se existe usuário apenas cadastrado
                else
                {
                    FinalizarListaUsuarios(inner);
                }
            }
                // nenhum template cadastrado
            else
            {
                // Any result other than 0 or 1 also ends the list.
                FinalizarListaUsuarios(inner); 
                
            }
            
        }

        public override void TratarRespostaDireta(EquipamentoInner inner)
        {
            throw new NotSupportedException();
        }
    }
}

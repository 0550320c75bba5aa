/*
 * Contract for a response type: first trim a received packet for a client, then process it.
 */
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.TiposResposta
{
    public abstract class TipoRespostaAbstract
    {
        public abstract byte[] TratarPacoteRecebido(ref byte[] pacote, InnerClient innerCliente);
        public abstract bool Processar(byte[] pacote, ref InnerClient innerAtual);
    }
}

/*
 * Base for ticket handlers: Verificar processes one packet for the given Inner and reports
 * success.
 */
using Brimeno.Inner.Comunicacao;

namespace Brimeno.Inner.Bilhetes
{
    public abstract class BilhetesAbstract
    {
        public abstract bool Verificar(byte[] pacote, InnerClient innerAtual);
    }
}
